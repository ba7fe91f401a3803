using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;

namespace SlideImageShow.Views.Filter
{
    /// <summary>
    /// Das ViewModel für das Dateityp-Filterfenster (FileTypeFilterWindow). Es verwaltet die Daten und die Logik für die Benutzeroberfläche.
    /// </summary>
    public class FileTypeFilterViewModel : INotifyPropertyChanged
    {
        private readonly List<SelectableFileType> _allFileTypesMasterList;
        private List<SelectableFileType> _viewableFileTypes = new List<SelectableFileType>();

        /// <summary>
        /// Die aktuell im UI gefilterte Liste der sichtbaren Dateitypen.
        /// </summary>
        public List<SelectableFileType> ViewableFileTypes
        {
            get => _viewableFileTypes;
            set
            {
                _viewableFileTypes = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ViewableFileTypes)));
            }
        }

        /// <summary>
        /// Die Liste der finalen Ergebnisse für "immer einbeziehen".
        /// </summary>
        public List<string> IncludeFileTypes { get; set; }

        /// <summary>
        /// Die Liste der finalen Ergebnisse für "immer ausschließen".
        /// </summary>
        public List<string> ExcludeFileTypes { get; set; }

        private string _searchText = string.Empty;
        /// <summary>
        /// Der aktuelle Suchtext aus dem Such-Textfeld. Bei Änderung wird der Filter verzögert ausgelöst.
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                // Restarting the timer on every keystroke runs the filter only once typing has
                // paused for 300 ms.
                _searchTimer.Stop();
                _searchTimer.Start();
            }
        }

        private readonly DispatcherTimer _searchTimer;

        // Ein Konstruktor, der die verfügbaren Daten empfängt.
        public FileTypeFilterViewModel(List<string> allFileTypes, List<string> initialInclude, List<string> initialExclude)
        {
            // WICHTIG: Wir erzeugen neue SelectableFileType-Objekte.
            _allFileTypesMasterList = allFileTypes
                .Select(k => new SelectableFileType(k))
                .OrderBy(k => k.Name)
                .ToList();

            // These are copies, so FinalizeSelection clears and refills them without touching the
            // caller's lists.
            IncludeFileTypes = new List<string>(initialInclude);
            ExcludeFileTypes = new List<string>(initialExclude);

            // Den Zustand der neuen Objekte anhand der initialen Listen setzen.
            foreach (var fileType in _allFileTypesMasterList)
            {
                // If a name appears in both initial lists, Include wins.
                if (IncludeFileTypes.Contains(fileType.Name))
                {
                    fileType.State = SelectableFileType.SelectionState.Include;
                }
                else if (ExcludeFileTypes.Contains(fileType.Name))
                {
                    fileType.State = SelectableFileType.SelectionState.Exclude;
                }
            }

            ViewableFileTypes = new List<SelectableFileType>(_allFileTypesMasterList);

            // Einen Timer für das verzögerte Filtern einrichten.
            _searchTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
            _searchTimer.Tick += (sender, args) =>
            {
                // Stopping inside Tick makes the filter run once per pause rather than every 300
                // ms.
                _searchTimer.Stop();
                PerformFilter();
            };
        }

        /// <summary>
        /// Filtert die Liste der sichtbaren Dateitypen basierend auf dem Suchtext.
        /// </summary>
        public void PerformFilter()
        {
            // An empty or whitespace-only search shows every type.
            if (string.IsNullOrWhiteSpace(SearchText))
            {
                // A new list is assigned so that the setter raises PropertyChanged.
                ViewableFileTypes = new List<SelectableFileType>(_allFileTypesMasterList);
                return;
            }

            // Matching is a case-insensitive substring test, so "JP" matches ".jpg".
            string searchTextLower = SearchText.ToLowerInvariant();
            ViewableFileTypes = _allFileTypesMasterList
                .Where(k => k.Name.ToLowerInvariant().Contains(searchTextLower))
                .ToList();
        }

        /// <summary>
        /// Finalisiert die Auswahl durch Sammeln der Ergebnisse.
        /// </summary>
        public void FinalizeSelection()
        {
            IncludeFileTypes.Clear();
            ExcludeFileTypes.Clear();

            // Results come from the master list, not the visible list, so entries hidden by the
            // current search keep their state.
            foreach (var fileType in _allFileTypesMasterList)
            {
                if (fileType.State == SelectableFileType.SelectionState.Include)
                {
                    IncludeFileTypes.Add(fileType.Name);
                }
                else if (fileType.State == SelectableFileType.SelectionState.Exclude)
                {
                    ExcludeFileTypes.Add(fileType.Name);
                }
            }
        }
        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
