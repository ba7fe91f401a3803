/*
 * Represents one folder node in a lazily loaded tree. Each real node starts with a single "..."
 * placeholder child, so the tree can show an expander before any disk access. The first time
 * IsExpanded becomes true, LoadChildren swaps the placeholder for the actual subfolders. Selection
 * is only stored and announced.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace SlideImageShow.Views.Dialogs
{
    public class DirectoryItemViewModel : INotifyPropertyChanged
    {
        private bool _isExpanded;
        private bool _isSelected;
        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; }
        public string FullPath { get; }
        /// <summary>
        /// Holds either the single placeholder or the loaded subfolders, never both.
        /// </summary>
        public ObservableCollection<DirectoryItemViewModel> Children { get; } = new();

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    if (_isExpanded)
                    {
                        // Children are filled before PropertyChanged is raised, so the tree sees
                        // them when it expands. Collapsing does not clear them.
                        LoadChildren();
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsExpanded)));
                }
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                }
            }
        }

        public DirectoryItemViewModel(string path, string displayName = null)
        {
            FullPath = path;
            // Path.GetFileName("C:\\Photos") gives "Photos", but for a drive root such as "C:\\"
            // it gives an empty string, so the full path is used as the name instead.
            Name = displayName ?? Path.GetFileName(path);
            if (string.IsNullOrEmpty(Name))
            {
                Name = path;
            }

            if (FullPath != "...")
            {
                Children.Add(new DirectoryItemViewModel("...", isDummy: true));
            }
        }

        /// <summary>
        /// Builds the placeholder node. It gets no placeholder of its own, so construction does not
        /// recurse.
        /// </summary>
        private DirectoryItemViewModel(string dummyName, bool isDummy)
        {
            FullPath = dummyName;
            Name = dummyName;
        }

        private void LoadChildren()
        {
            // Runs only while the placeholder is the sole child, so expanding the node again does
            // not read the disk again.
            if (Children.Count == 1 && Children[0].FullPath == "...")
            {
                Children.Clear();
                // If access is denied, the node is left with no children. Because the placeholder
                // is already gone, it is not retried.
                try
                {
                    // Sorted by full path, which within one parent orders the folders by name.
                    var subDirs = Directory.GetDirectories(FullPath).OrderBy(d => d);
                    foreach (var dir in subDirs)
                    {
                        Children.Add(new DirectoryItemViewModel(dir));
                    }
                }
                catch (UnauthorizedAccessException) { }
            }
        }
    }
}
