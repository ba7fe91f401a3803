/*
 * Moves slideshow settings between an AppSettings object and this control's inputs, in both
 * directions. LoadSettings writes the settings into the radios, combos and sliders, and
 * SaveSettings reads them back into a settings object. SubscribeToChangeEvents wires the inputs to
 * a save callback and to GridSettingsChanged. UpdateTransitionComboFilter narrows the transition
 * list in the Split, Grid, Mosaic and Collage modes. It does nothing until LoadSettings or
 * SaveSettings has stored a settings object.
 */
using SlideImageShow.Models;
using SlideImageShow.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SlideImageShow.Views.MainWindowControls
{
    public partial class TransitionsControl : UserControl, IMainWindowSettingsBlock
    {
        #region Felder und Konstruktor
        /// <summary>
        /// Every TransitionType value in enum order; it is the unfiltered items source and the base
        /// that filtering works from.
        /// </summary>
        private readonly List<TransitionType> _allTransitions;
        /// <summary>
        /// True while LoadSettings runs, so the ImageDurationControl.ValueChanged handler skips
        /// saving. No other handler checks this flag.
        /// </summary>
        private bool _isUpdatingDurationProgrammatically = false;
        /// <summary>
        /// Last settings object given to LoadSettings or SaveSettings; its
        /// GridModeBlockedTransitions drives UpdateTransitionComboFilter.
        /// </summary>
        private AppSettings? _currentSettings;
        private Action? _saveAction;
        public event Action? ManageEffectGroupsClicked;
        public event Action? GridSettingsChanged;

        public TransitionsControl()
        {
            InitializeComponent();
            _allTransitions = Enum.GetValues(typeof(TransitionType)).Cast<TransitionType>().ToList();
            TransitionCombo.ItemsSource = _allTransitions;
            // A minimum of 1 matches the Math.Max(1, …) clamps in LoadSettings and SaveSettings.
            ImageDurationControl.Minimum = 1;
        }
        #endregion

        #region Implementierung von IMainWindowSettingsBlock
        /// <summary>
        /// Stores the settings for later filtering, then fills each control; ImageDuration is read
        /// as seconds and shown in the saved unit.
        /// </summary>
        public void LoadSettings(AppSettings settings)
        {
            _currentSettings = settings;
            _isUpdatingDurationProgrammatically = true;

            // --- Display-Modus laden und RadioButton setzen ---
            switch (settings.DisplayMode)
            {
                case "Split": DisplayModeSplitRadio.IsChecked = true; break;
                case "Grid": DisplayModeGridRadio.IsChecked = true; break;
                case "Mosaic": DisplayModeMosaicRadio.IsChecked = true; break;
                case "Collage": DisplayModeCollageRadio.IsChecked = true; break;
                // Any DisplayMode string not listed above, including null, selects Single.
                case "Single":
                default: DisplayModeSingleRadio.IsChecked = true; break;
            }

            // Animationsmodus laden
            if (settings.GridAnimationMode == "Simultaneous")
                GridAnimationSimultaneousRadio.IsChecked = true;
            else
                GridAnimationSequentialRadio.IsChecked = true;

            // Has to run after the display-mode radio is set, since it reads those radios. It also
            // runs before the saved transition is chosen, so that choice is checked against the
            // filtered list.
            UpdateTransitionComboFilter();

            // The saved transition is kept only if it is a defined enum value and still in the
            // current items source; otherwise the first item is selected.
            if (Enum.IsDefined(typeof(TransitionType), settings.Transition) && TransitionCombo.ItemsSource is IEnumerable<TransitionType> availableTransitions && availableTransitions.Contains(settings.Transition))
            {
                TransitionCombo.SelectedItem = settings.Transition;
            }
            else if (TransitionCombo.Items.Count > 0)
            {
                TransitionCombo.SelectedIndex = 0;
            }

            double displayImageDuration = settings.ImageDuration;
            string unit = settings.ImageDurationUnit;
            // Finds the unit item by its Tag and falls back to the first item. The division below
            // still uses the raw unit string.
            var unitItem = ImageDurationUnitCombo.Items.Cast<ComboBoxItem>().FirstOrDefault(i => i.Tag?.ToString() == unit) ?? ImageDurationUnitCombo.Items[0];
            ImageDurationUnitCombo.SelectedItem = unitItem;
            // Example: 120 stored seconds with unit "m" shows 2, and 7200 with "h" shows 2.
            if (unit == "m") displayImageDuration /= 60.0;
            else if (unit == "h") displayImageDuration /= 3600.0;
            // Sub-minimum results are raised to 1: 30 seconds in "m" would be 0.5 and shows as 1.
            ImageDurationControl.Value = Math.Max(1, displayImageDuration);

            TransitionDurationControl.Value = settings.TransitionDuration;
            LoopCheck.IsChecked = settings.Loop;
            CombineEffectsCheck.IsChecked = settings.CombineEffects;
            // Relies on PopulateEffectGroups having filled the combo; with no items nothing is
            // selected.
            SelectEffectGroup(settings.SelectedTransitionGroup);

            // Layout styles match on the ComboBoxItem Tag, and an unknown or null style falls back
            // to the first item.
            var splitItem = SplitLayoutStyleCombo.Items.OfType<ComboBoxItem>().FirstOrDefault(cbi => cbi.Tag?.ToString() == settings.SplitLayoutStyle);
            SplitLayoutStyleCombo.SelectedItem = splitItem ?? SplitLayoutStyleCombo.Items[0];

            var gridItem = GridLayoutStyleCombo.Items.OfType<ComboBoxItem>().FirstOrDefault(cbi => cbi.Tag?.ToString() == settings.GridLayoutStyle);
            GridLayoutStyleCombo.SelectedItem = gridItem ?? GridLayoutStyleCombo.Items[0];

            DynamicLayoutImageCountSlider.Value = settings.DynamicLayoutImageCount;
            CollageRowHeightSlider.Value = settings.CollageRowHeight;

            if (settings.EffectOrder == "Random") EffectOrderRandomRadio.IsChecked = true;
            else EffectOrderChronologicalRadio.IsChecked = true;
            // Reset only here, after every control has been written.
            _isUpdatingDurationProgrammatically = false;
        }

        /// <summary>
        /// Replaces the group list without reselecting; call SelectEffectGroup afterwards to
        /// restore a choice.
        /// </summary>
        public void PopulateEffectGroups(List<string> groupNames)
        {
            EffectGroupCombo.ItemsSource = groupNames;
        }

        public void SelectEffectGroup(string groupName)
        {
            if (EffectGroupCombo.Items.Contains(groupName))
            {
                EffectGroupCombo.SelectedItem = groupName;
            }
            else if (EffectGroupCombo.Items.Count > 0)
            {
                EffectGroupCombo.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Writes every control back into the given settings object and keeps it for later
        /// filtering.
        /// </summary>
        public void SaveSettings(AppSettings settings)
        {
            _currentSettings = settings; // Stellt sicher, dass wir immer das aktuell geladene Settings-Objekt verwenden
            if (TransitionCombo.SelectedItem is TransitionType selectedTransition)
                settings.Transition = selectedTransition;

            double displayValue = ImageDurationControl.Value;
            // Falls back to seconds when nothing is selected or the Tag is not a string.
            string unit = (ImageDurationUnitCombo.SelectedItem as ComboBoxItem)?.Tag as string ?? "s";
            settings.ImageDurationUnit = unit;
            double multiplier = unit switch { "m" => 60.0, "h" => 3600.0, _ => 1.0 };
            // Converts the shown value back to seconds: 2 in "h" stores 7200. The result is never
            // below 1.
            settings.ImageDuration = Math.Max(1.0, displayValue * multiplier);

            settings.TransitionDuration = TransitionDurationControl.Value;
            settings.Loop = LoopCheck.IsChecked ?? false;
            settings.CombineEffects = CombineEffectsCheck.IsChecked ?? false;
            // Without a selected group, the fixed name "Alle Effekte" is stored.
            settings.SelectedTransitionGroup = EffectGroupCombo.SelectedItem as string ?? "Alle Effekte";

            // --- Display-Modus speichern ---
            if (DisplayModeSplitRadio.IsChecked == true) settings.DisplayMode = "Split";
            else if (DisplayModeGridRadio.IsChecked == true) settings.DisplayMode = "Grid";
            else if (DisplayModeMosaicRadio.IsChecked == true) settings.DisplayMode = "Mosaic";
            else if (DisplayModeCollageRadio.IsChecked == true) settings.DisplayMode = "Collage";
            else settings.DisplayMode = "Single";

            if (GridAnimationSimultaneousRadio.IsChecked == true)
                settings.GridAnimationMode = "Simultaneous";
            else
                settings.GridAnimationMode = "Sequential";


            // With no ComboBoxItem selected, the existing SplitLayoutStyle stays unchanged; a null
            // Tag stores "1x2".
            if (SplitLayoutStyleCombo.SelectedItem is ComboBoxItem selectedSplitItem)
                settings.SplitLayoutStyle = selectedSplitItem.Tag?.ToString() ?? "1x2";

            if (GridLayoutStyleCombo.SelectedItem is ComboBoxItem selectedGridItem)
                settings.GridLayoutStyle = selectedGridItem.Tag?.ToString() ?? "2x2";

            // The int cast truncates fractional slider values, so 3.7 becomes 3.
            settings.DynamicLayoutImageCount = (int)DynamicLayoutImageCountSlider.Value;
            settings.CollageRowHeight = (int)CollageRowHeightSlider.Value;

            settings.EffectOrder = EffectOrderRandomRadio.IsChecked == true ? "Random" : "Chronological";
        }

        /// <summary>
        /// Each call adds a new set of handlers; none are removed here.
        /// </summary>
        public void SubscribeToChangeEvents(Action saveAction)
        {
            _saveAction = saveAction;
            // The lambdas read the _saveAction field, so they call whichever action was assigned
            // last.
            TransitionCombo.SelectionChanged += (s, e) => _saveAction();
            ImageDurationControl.ValueChanged += (s, e) => { if (!_isUpdatingDurationProgrammatically) _saveAction(); };
            ImageDurationUnitCombo.SelectionChanged += (s, e) => _saveAction();
            TransitionDurationControl.ValueChanged += (s, e) => _saveAction();
            LoopCheck.Checked += (s, e) => _saveAction();
            LoopCheck.Unchecked += (s, e) => _saveAction();
            CombineEffectsCheck.Checked += (s, e) => _saveAction();
            CombineEffectsCheck.Unchecked += (s, e) => _saveAction();
            EffectGroupCombo.SelectionChanged += (s, e) => _saveAction();

            // SaveAction und GridSettingsChanged bei Änderung des Display-Modus
            DisplayModeSingleRadio.Checked += (s, e) => { _saveAction(); GridSettingsChanged?.Invoke(); };
            // Only Checked is handled. Checking one radio in a group unchecks the others, so a
            // mode switch raises one handler.
            DisplayModeSplitRadio.Checked += (s, e) => { _saveAction(); GridSettingsChanged?.Invoke(); };
            DisplayModeGridRadio.Checked += (s, e) => { _saveAction(); GridSettingsChanged?.Invoke(); };
            DisplayModeMosaicRadio.Checked += (s, e) => { _saveAction(); GridSettingsChanged?.Invoke(); };
            DisplayModeCollageRadio.Checked += (s, e) => { _saveAction(); GridSettingsChanged?.Invoke(); };
            GridAnimationSequentialRadio.Checked += (s, e) => { _saveAction(); GridSettingsChanged?.Invoke(); };
            GridAnimationSimultaneousRadio.Checked += (s, e) => { _saveAction(); GridSettingsChanged?.Invoke(); };
            // Layout combos and sliders only raise GridSettingsChanged; they do not call the save
            // action.
            SplitLayoutStyleCombo.SelectionChanged += (s, e) => GridSettingsChanged?.Invoke();
            GridLayoutStyleCombo.SelectionChanged += (s, e) => GridSettingsChanged?.Invoke();
            DynamicLayoutImageCountSlider.ValueChanged += (s, e) => GridSettingsChanged?.Invoke();
            CollageRowHeightSlider.ValueChanged += (s, e) => GridSettingsChanged?.Invoke();
            EffectOrderChronologicalRadio.Checked += (s, e) => _saveAction();
            EffectOrderRandomRadio.Checked += (s, e) => _saveAction();
        }
        #endregion

        #region Event-Handler und interne Logik
        /// <summary>
        /// Forwards the button click to ManageEffectGroupsClicked.
        /// </summary>
        private void ManageEffectGroupsButton_Click(object sender, RoutedEventArgs e)
        {
            ManageEffectGroupsClicked?.Invoke();
        }

        /// <summary>
        /// Rebuilds the transition items source from the current display-mode radios and keeps the
        /// previous selection when it survives the filter.
        /// </summary>
        public void UpdateTransitionComboFilter()
        {
            if (_currentSettings == null) return;

            // --- TransitionType ist nullable, da selectedTransition auch auf null geprüft wird ---
            TransitionType? selectedTransition = TransitionCombo.SelectedItem as TransitionType?;

            // Every display mode except Single counts as multi-frame.
            bool isMultiFrameMode = DisplayModeGridRadio.IsChecked == true || DisplayModeSplitRadio.IsChecked == true || DisplayModeMosaicRadio.IsChecked == true || DisplayModeCollageRadio.IsChecked == true;

            if (isMultiFrameMode)
            {
                // Blocked entries are compared with the enum names from ToString(), so they must
                // match exactly, including case.
                var blockedEffects = _currentSettings.GridModeBlockedTransitions.ToHashSet();
                var filteredTransitions = _allTransitions.Where(t => !blockedEffects.Contains(t.ToString())).ToList();
                // The earlier selection was captured above because the items source is replaced
                // here.
                TransitionCombo.ItemsSource = filteredTransitions;
            }
            else
            {
                TransitionCombo.ItemsSource = _allTransitions;
            }

            // Example: if the selected effect is in GridModeBlockedTransitions and Grid is
            // checked, it drops out of the list and the first remaining item is selected.
            if (selectedTransition.HasValue && TransitionCombo.ItemsSource is IEnumerable<TransitionType> availableTransitions && availableTransitions.Contains(selectedTransition.Value))
            {
                TransitionCombo.SelectedItem = selectedTransition.Value;
            }
            else if (TransitionCombo.Items.Count > 0)
            {
                TransitionCombo.SelectedIndex = 0;
            }
        }
        #endregion
    }
}
