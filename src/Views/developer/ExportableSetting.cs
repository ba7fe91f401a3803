/*
 * Selectable entry in a list of settings to export. It holds a name, a description, and a checkbox
 * state that starts out selected.
 */
using System.ComponentModel;

namespace SlideImageShow.Views.Developer
{
    public class ExportableSetting : INotifyPropertyChanged
    {
        private bool _isSelected = true;
        /// <summary>
        /// Notifies on every set, even when the value is unchanged. Name and Description never
        /// notify.
        /// </summary>
        public bool IsSelected { get => _isSelected; set { _isSelected = value; OnPropertyChanged(nameof(IsSelected)); } }
        public string Name { get; set; }
        public string Description { get; set; }

        public ExportableSetting(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
