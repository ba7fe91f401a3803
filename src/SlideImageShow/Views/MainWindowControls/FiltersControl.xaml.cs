/*
 * Copies the filter part of AppSettings into WPF controls and back, and passes user actions to its
 * host as events. LoadSettings fills expander states, the format choice, the file name mode and
 * text, and the keyword and file type lists from the settings, and SaveSettings reads the same
 * controls back into them. SubscribeToChangeEvents connects control changes to a save callback
 * from the caller, and for the format combo and the radio buttons it also raises FilterChanged.
 * The button handlers do no work themselves and only raise events. Within this class the lists are
 * filled only by LoadSettings.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using SlideImageShow.Models;

namespace SlideImageShow.Views.MainWindowControls
{
    public partial class FiltersControl : UserControl, IMainWindowSettingsBlock
    {
        public event Action? OpenFilterWindowClicked;
        /// <summary>
        /// Carries no data, so the subscriber has to find the selected keyword itself.
        /// </summary>
        public event Action? RemoveKeywordClicked;
        public event Action? OpenFileTypesFilterClicked;
        public event Action? RemoveFileTypeClicked;
        /// <summary>
        /// Both arguments come from the control's current state: the text box content and the mode
        /// from GetCurrentFileNameMode, e.g. ("IMG_", "startswith").
        /// </summary>
        public event Action<string, string>? IncludeFileNameClicked;
        public event Action<string, string>? ExcludeFileNameClicked;
        public event Action? RemoveFileNamePartClicked;
        /// <summary>
        /// Raised only for the format combo and the radio buttons, after saveAction runs; text
        /// edits and expander toggles do not raise it.
        /// </summary>
        public event Action? FilterChanged;

        public FiltersControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// If SubscribeToChangeEvents has already run, the assignments here raise SelectionChanged
        /// and Checked, so saveAction and FilterChanged can run partway through loading.
        /// </summary>
        public void LoadSettings(AppSettings settings)
        {
            // Expander States
            ImageFormatFilterExpander.IsExpanded = settings.IsImageFormatFilterExpanded;
            FileNameFilterExpander.IsExpanded = settings.IsFileNameFilterExpanded;
            KeywordFilterExpander.IsExpanded = settings.IsKeywordFilterExpanded;
            FileTypeFilterExpander.IsExpanded = settings.IsFileTypeFilterExpanded;

            // ImageFormat
            var formatItem = FormatFilterCombo.Items.OfType<ComboBoxItem>().FirstOrDefault(i => (string?)i.Tag == settings.ImageFormatFilter);
            if (formatItem != null) FormatFilterCombo.SelectedItem = formatItem;

            // FileName
            FileNameFilterTextBox.Text = settings.FileNameFilter;
            // The stored mode is compared case-sensitively; any unknown value, including null or
            // "Contains", selects the contains radio, which SaveSettings then writes back as
            // "contains".
            switch (settings.FileNameFilterMode)
            {
                case "doesnotcontain": FileNameDoesNotContainRadio.IsChecked = true; break;
                case "startswith": FileNameStartsWithRadio.IsChecked = true; break;
                case "endswith": FileNameEndsWithRadio.IsChecked = true; break;
                default: FileNameContainsRadio.IsChecked = true; break;
            }
            // ToList gives each list box its own copy, so later edits to the settings collections
            // don't show until LoadSettings runs again; SaveSettings reads these copies back
            // through Items.
            IncludeFileNamePartsList.ItemsSource = settings.IncludeFileNameParts.ToList();
            ExcludeFileNamePartsList.ItemsSource = settings.ExcludeFileNameParts.ToList();

            // Keywords
            IncludeKeywordsList.ItemsSource = settings.IncludeKeywords.ToList();
            ExcludeKeywordsList.ItemsSource = settings.ExcludeKeywords.ToList();
            // Only the exact string "AND" selects AND; every other value, null included, falls
            // back to OR.
            if (settings.IncludeKeywordsLogic == "AND") IncludeLogicAndRadio.IsChecked = true; else IncludeLogicOrRadio.IsChecked = true;

            // FileTypes
            IncludeFileTypesList.ItemsSource = settings.IncludeFileTypes.ToList();
            ExcludeFileTypesList.ItemsSource = settings.ExcludeFileTypes.ToList();
        }

        public void SaveSettings(AppSettings settings)
        {
            // Expander States
            settings.IsImageFormatFilterExpanded = ImageFormatFilterExpander.IsExpanded;
            settings.IsFileNameFilterExpanded = FileNameFilterExpander.IsExpanded;
            settings.IsKeywordFilterExpanded = KeywordFilterExpander.IsExpanded;
            settings.IsFileTypeFilterExpanded = FileTypeFilterExpander.IsExpanded;

            // ImageFormat
            settings.ImageFormatFilter = (FormatFilterCombo.SelectedItem as ComboBoxItem)?.Tag as string ?? "Egal";

            // FileName
            settings.FileNameFilter = FileNameFilterTextBox.Text;
            // Checks the radios in the same order as GetCurrentFileNameMode, so "contains" is
            // stored only when none of the other three is checked.
            if (FileNameDoesNotContainRadio.IsChecked == true) settings.FileNameFilterMode = "doesnotcontain";
            else if (FileNameStartsWithRadio.IsChecked == true) settings.FileNameFilterMode = "startswith";
            else if (FileNameEndsWithRadio.IsChecked == true) settings.FileNameFilterMode = "endswith";
            else settings.FileNameFilterMode = "contains";
            // Cast<string> expects every item to be a string, which holds while ItemsSource is the
            // string list set in LoadSettings; any other item type would throw
            // InvalidCastException.
            settings.IncludeFileNameParts = IncludeFileNamePartsList.Items.Cast<string>().ToList();
            settings.ExcludeFileNameParts = ExcludeFileNamePartsList.Items.Cast<string>().ToList();

            // Keywords
            settings.IncludeKeywords = IncludeKeywordsList.Items.Cast<string>().ToList();
            settings.ExcludeKeywords = ExcludeKeywordsList.Items.Cast<string>().ToList();
            // An unchecked or indeterminate AND radio is stored as OR.
            settings.IncludeKeywordsLogic = IncludeLogicAndRadio.IsChecked == true ? "AND" : "OR";

            // FileTypes
            settings.IncludeFileTypes = IncludeFileTypesList.Items.Cast<string>().ToList();
            settings.ExcludeFileTypes = ExcludeFileTypesList.Items.Cast<string>().ToList();
        }

        /// <summary>
        /// Each call adds another set of handlers, so calling it twice makes every change run
        /// saveAction twice.
        /// </summary>
        public void SubscribeToChangeEvents(Action saveAction)
        {
            // Expanders speichern
            ImageFormatFilterExpander.Expanded += (s,e) => saveAction();
            ImageFormatFilterExpander.Collapsed += (s,e) => saveAction();
            FileNameFilterExpander.Expanded += (s,e) => saveAction();
            FileNameFilterExpander.Collapsed += (s,e) => saveAction();
            KeywordFilterExpander.Expanded += (s,e) => saveAction();
            KeywordFilterExpander.Collapsed += (s,e) => saveAction();
            FileTypeFilterExpander.Expanded += (s,e) => saveAction();
            FileTypeFilterExpander.Collapsed += (s,e) => saveAction();

            // Filter Change Events
            FormatFilterCombo.SelectionChanged += (s, e) => { 
                saveAction(); 
                FilterChanged?.Invoke(); 
            }; 
            
            // Saves on every text change but raises no FilterChanged.
            FileNameFilterTextBox.TextChanged += (s, e) => saveAction();
            
            // Checked fires only on the radio that becomes checked, and Unchecked is not handled,
            // so switching modes gives one save and one FilterChanged.
            FileNameContainsRadio.Checked += (s, e) => { 
                saveAction(); 
                FilterChanged?.Invoke(); 
            };
            FileNameDoesNotContainRadio.Checked += (s, e) => { 
                saveAction(); 
                FilterChanged?.Invoke(); 
            };
            FileNameStartsWithRadio.Checked += (s, e) => { 
                saveAction(); 
                FilterChanged?.Invoke(); 
            };
            FileNameEndsWithRadio.Checked += (s, e) => { 
                saveAction(); 
                FilterChanged?.Invoke(); 
            };

            IncludeLogicOrRadio.Checked += (s, e) => { 
                saveAction(); 
                FilterChanged?.Invoke(); 
            };
            IncludeLogicAndRadio.Checked += (s, e) => { 
                saveAction(); 
                FilterChanged?.Invoke(); 
            };
        }

        private void OpenFilterWindowButton_Click(object sender, System.Windows.RoutedEventArgs e) => OpenFilterWindowClicked?.Invoke();
        private void RemoveKeywordButton_Click(object sender, System.Windows.RoutedEventArgs e) => RemoveKeywordClicked?.Invoke();
        private void OpenFileTypesFilterButton_Click(object sender, System.Windows.RoutedEventArgs e) => OpenFileTypesFilterClicked?.Invoke();
        private void RemoveFileTypeButton_Click(object sender, System.Windows.RoutedEventArgs e) => RemoveFileTypeClicked?.Invoke();

        /// <summary>
        /// Passes the text as it is, even if it is empty; any check of it is left to the
        /// subscriber.
        /// </summary>
        private void IncludeFileNameButton_Click(object sender, System.Windows.RoutedEventArgs e) => IncludeFileNameClicked?.Invoke(FileNameFilterTextBox.Text, GetCurrentFileNameMode());
        private void ExcludeFileNameButton_Click(object sender, System.Windows.RoutedEventArgs e) => ExcludeFileNameClicked?.Invoke(FileNameFilterTextBox.Text, GetCurrentFileNameMode());
        private void RemoveFileNamePartButton_Click(object sender, System.Windows.RoutedEventArgs e) => RemoveFileNamePartClicked?.Invoke();

        /// <summary>
        /// Maps the checked radio to the same mode strings that SaveSettings stores.
        /// </summary>
        private string GetCurrentFileNameMode()
        {
            if (FileNameDoesNotContainRadio.IsChecked == true) return "doesnotcontain";
            if (FileNameStartsWithRadio.IsChecked == true) return "startswith";
            if (FileNameEndsWithRadio.IsChecked == true) return "endswith";
            return "contains";
        }
    }
}
