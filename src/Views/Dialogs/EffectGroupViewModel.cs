/*
 * Wraps an EffectGroup for editing in a dialog, with an editable Name that raises PropertyChanged
 * and a sorted copy of the group's transition names. OriginalName keeps the name from construction
 * until UpdateOriginalName copies the current Name into it.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using SlideImageShow.Models;

namespace SlideImageShow.Views.Dialogs;

public class EffectGroupViewModel : INotifyPropertyChanged
{
    private string _name;
    public string OriginalName { get; private set; }

    public string Name
    {
        get => _name;
        set
        {
            // Raises PropertyChanged even when the new name equals the old one.
            _name = value;
            OnPropertyChanged(nameof(Name));
        }
    }

    public ObservableCollection<string> TransitionNames { get; set; }

    public EffectGroupViewModel(EffectGroup group)
    {
        OriginalName = group.Name;
        _name = group.Name;
        TransitionNames = new ObservableCollection<string>(group.TransitionNames.OrderBy(n => n));
    }

    public void UpdateOriginalName() => OriginalName = Name;

    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
