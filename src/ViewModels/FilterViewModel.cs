using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;

namespace SlideImageShow.ViewModels
{
	#region SelectableKeyword
	/// <summary>
	/// Repräsentiert ein Keyword, das im UI als Toggle-Button dargestellt wird.
	/// Die Klasse implementiert INotifyPropertyChanged, damit die UI auf Änderungen des
	/// IsSelected-Status reagieren kann.
	/// </summary>
	public class SelectableKeyword : INotifyPropertyChanged
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der SelectableKeyword-Klasse.
        /// </summary>
        /// <param name="name">Der Name des Keywords.</param>
        public SelectableKeyword(string name)
        {
            // The state is set through the field, so construction raises no PropertyChanged.
            Name = name;
            _state = SelectionState.None;
        }

        /// <summary>
        /// Der Anzeigename des Keywords.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gibt oder setzt den aktuellen Auswahlzustand des Keywords (None, Include oder Exclude).
        /// </summary>
        public SelectionState State
        {
            get => _state;
            set
            {
                // Assigning the current state again raises no event, so repeated toggles to the
                // same value do not refresh bindings.
                if (_state != value)
                {
                    _state = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(State)));
                }
            }
        }
        private SelectionState _state;

        /// <summary>
        /// Tritt auf, wenn sich der Wert einer Eigenschaft ändert.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Definiert die möglichen Auswahlzustände für ein Keyword.
        /// </summary>
        public enum SelectionState
        {
            /// <summary>Weder in Include-, noch in Exclude-Liste vorhanden.</summary>
            None,
            /// <summary>Muss im Keyword-Kontext auf den Slides vorhanden sein.</summary>
            Include,
            /// <summary>Darf im Keyword-Kontext auf den Slides NICHT vorhanden sein.</summary>
            Exclude
        }
    }
	#endregion


	#region FilterViewModel
	/// <summary>
	/// Das ViewModel für den Keyword-Filter-Dialog.
	/// Verwaltet den Zustand der Keyword-Auswahl und die Logik für die progressive Suche.
	/// </summary>
	public class FilterViewModel : INotifyPropertyChanged
    {
        #region Consts, Vars, Structs

		/// <summary>
		/// Die Liste aller verfügbaren, nachgeladenen Keywords (die "Meister-Liste").
		/// Dient als Datenquelle für Such-Filterungen.
		/// </summary>
		private readonly List<SelectableKeyword> _allKeywordsMasterList;

		/// <summary>
		/// Timer, um die Ausführung der Suche (PerformSearch) zu verzögern (Debounce Pattern).
		/// </summary>
		private DispatcherTimer _searchTimer;

        #endregion

        #region PublicProperties

		/// <summary>
		/// Die Liste der Keywords, die im UI angezeigt werden.
		/// Diese Liste wird zur Laufzeit gefiltert.
		/// </summary>
		public List<SelectableKeyword> ViewableKeywords
        {
            get => _viewableKeywords;
            set
            {
                _viewableKeywords = value;
                // This raises the event on every assignment, even with the same list.
                // PerformFilter always assigns a new list, so the bound view re-reads the items
                // each time.
                PropertyChanged?.Invoke(this, new(nameof(ViewableKeywords)));
            }
        }
		private List<SelectableKeyword> _viewableKeywords;


		/// <summary>
		/// Liste der Keywords, die im Include-Modus hinzugefügt wurden.
		/// </summary>
		public List<string> IncludeKeywords { get; set; }

		/// <summary>
		/// Liste der Keywords, die im Exclude-Modus hinzugefügt wurden.
		/// </summary>
		public List<string> ExcludeKeywords { get; set; }

		/// <summary>
		/// Der aktuelle Suchtext. Löst nach einer Verzögerung (Timer) den Filter aus (Debounce).
		/// </summary>
		public string SearchText
		{
			get => _searchText;
			set
			{
				// Die progressive Suche wird gestartet (mit Verzögerung, um Performance zu sichern).
				_searchText = value;
				// Stop followed by Start restarts the 300 ms interval. Every keystroke postpones
				// the filter, so typing "abc" quickly runs it once, 300 ms after the last key.
				_searchTimer.Stop();
				_searchTimer.Start();
			}
		}
		private string _searchText = string.Empty;

		#endregion

		#region EventHandling, Interfaces, Overrides

		/// <summary>
		/// Tritt auf, wenn sich der Wert einer Eigenschaft ändert. Erforderlich für das Data Binding in WPF.
		/// </summary>
		public event PropertyChangedEventHandler? PropertyChanged;

		#endregion

		#region Constructors and Destructors

		/// <summary>
		/// Konstruktor des ViewModels.
		/// Lädt die Meister-Liste und initialisiert den Zustand basierend auf Settings/Kontext.
		/// </summary>
		/// <param name="allKeywords">Die Liste ALLER verfügbaren Keywords (Meister-Liste).</param>
		/// <param name="initialInclude">Die aktuell für Include ausgewählten Keywords.</param>
		/// <param name="initialExclude">Die aktuell für Exclude ausgewählten Keywords.</param>
		public FilterViewModel(List<string> allKeywords, List<string> initialInclude, List<string> initialExclude)
        {
			// Each name gets its own SelectableKeyword. Duplicate names produce separate entries
			// that are toggled independently.
			_allKeywordsMasterList = allKeywords.Select(k => new SelectableKeyword(k)).ToList();

			// These are copies. FinalizeSelection rewrites these copies, not the caller's lists,
			// so callers must read the result from these properties.
			IncludeKeywords = new(initialInclude);
			ExcludeKeywords = new(initialExclude);

			// Initiale Auswahl basierend auf den übergebenen Keywords setzen
			foreach (SelectableKeyword key in _allKeywordsMasterList)
			{
				// A name found in both lists becomes Include, because Include is checked first.
				if (IncludeKeywords.Contains(key.Name))
				{
					key.State = SelectableKeyword.SelectionState.Include;
				}
				else if (ExcludeKeywords.Contains(key.Name))
				{
					key.State = SelectableKeyword.SelectionState.Exclude;
				}
			}

			// Die initiale View-Liste ist die vollständige Meister-Liste
			_viewableKeywords = new(_allKeywordsMasterList);

			// Timer initialisieren
			_searchTimer = new()
			{
				Interval = TimeSpan.FromMilliseconds(300) // Verzögerung für die progressive Suche
			};
			_searchTimer.Tick += (sender, args) =>
			{
				// DispatcherTimer repeats until stopped. Stopping here makes each pause in typing
				// run the filter once.
				_searchTimer.Stop();
				// Default-Modus ist "enthält"
				PerformFilter("enthält");
			};
		}

		#endregion

		#region Methods


		/// <summary>
		/// Filtert die Meister-Liste progressiv basierend auf dem aktuellen Suchtext.
		/// </summary>
		/// <param name="mode">Suchmodus: "beginnt mit", "enthält" (Default), "endet mit".</param>
		public void PerformFilter(string mode = "enthält")
		{
			// A whitespace-only search counts as empty and restores the full list.
			if (string.IsNullOrWhiteSpace(SearchText))
			{
				// Wenn der Suchtext leer ist, zeige die gesamte Meister-Liste
				ViewableKeywords = [.. _allKeywordsMasterList];
				return;
			}

			// Both sides are lowered with the invariant culture, so matching ignores case the same
			// way under every UI culture. The search text is not trimmed, so a leading space must
			// match as well.
			string searchTextLower = SearchText.ToLowerInvariant();

			ViewableKeywords = [.. _allKeywordsMasterList
					.Where(k =>
					{
						string keywordLower = k.Name.ToLowerInvariant();

						// Any mode string not listed here falls back to "contains".
						switch (mode)
						{
							case "beginnt mit":
								return keywordLower.StartsWith(searchTextLower);
							case "endet mit":
								return keywordLower.EndsWith(searchTextLower);
							case "enthält":
							default:
								return keywordLower.Contains(searchTextLower);
						}
					})];
		}


		/// <summary>
		/// Setzt den Include- oder Exclude-Status für alle aktuell im View sichtbaren Keywords (die gefiltert sind).
		/// </summary>
		/// <param name="include">True, um auf Include zu setzen, False, um auf Exclude zu setzen.</param>
		public void SelectAllVisible(bool include)
        {
			SelectableKeyword.SelectionState state = include ? SelectableKeyword.SelectionState.Include : SelectableKeyword.SelectionState.Exclude;

			// Only the keywords currently shown change. Keywords hidden by the search keep their
			// state, and this method never resets anything to None.
			foreach (SelectableKeyword key in ViewableKeywords)
			{
				key.State = state;
			}
        }


		/// <summary>
		/// Finalisiert die Auswahl und aktualisiert die Include/Exclude-Datenlisten.
		/// </summary>
		public void FinalizeSelection()
		{
			// Wir nutzen die Meister-Liste, da sie den *tatsächlichen* Zustand enthält.

			IncludeKeywords.Clear();
			// Both lists are rebuilt from the master list rather than the filtered view. Choices
			// on keywords hidden by the current search are therefore kept, in master-list order.
			ExcludeKeywords.Clear();

			foreach (SelectableKeyword key in _allKeywordsMasterList)
			{
				if (key.State == SelectableKeyword.SelectionState.Include)
				{
					IncludeKeywords.Add(key.Name);
				}
				else if (key.State == SelectableKeyword.SelectionState.Exclude)
				{
					ExcludeKeywords.Add(key.Name);
				}
			}
		}

		#endregion
	}
	#endregion
}
