/*
 * Holds one keyword's name and its None, Include or Exclude mark, starting at None and notifying
 * bindings when the mark changes.
 */
using System.ComponentModel;

namespace SlideImageShow.Views.Filter;

public class SelectableKeyword : INotifyPropertyChanged
{
    public enum SelectionState { None, Include, Exclude }

    public string Name { get; }
    private SelectionState _state;

    public SelectionState State
    {
        get => _state;
        set
        {
            // Repeated assignments of the same state stay silent.
            if (_state != value)
            {
                _state = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(State)));
            }
        }
    }

    public SelectableKeyword(string name)
    {
        Name = name;
        _state = SelectionState.None;
    }

    public event PropertyChangedEventHandler? PropertyChanged;
}
