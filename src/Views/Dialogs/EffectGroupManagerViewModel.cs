/*
 * Backs a two-list editor for named effect groups: the groups come from EffectGroupService, and
 * for the selected group the effect names are split into those it includes and the remaining
 * TransitionType names. Add and remove moves edit only the two working lists, which are copied
 * back into the group when the selection changes or SaveChanges runs. New groups and renames stay
 * in memory until SaveChanges, which deletes stale stored groups and then writes every group.
 * Deleting a group, by contrast, removes it from storage at once.
 */
using SlideImageShow.Models;
using SlideImageShow.Resources;
using SlideImageShow.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace SlideImageShow.Views.Dialogs
{
    /// <summary>
    /// The main ViewModel for the EffectGroupManagerWindow. It manages the state of the two-column
    /// list management UI and interacts with the service layer.
    /// </summary>
    public class EffectGroupManagerViewModel : INotifyPropertyChanged
    {
        private readonly EffectGroupService _effectGroupService;
        /// <summary>
        /// All TransitionType names in alphabetical order; UpdateEffectLists filters this list to
        /// build the available column.
        /// </summary>
        private readonly List<string> _masterEffectList;
        private string _effectsInGroupHeader = "";
        private EffectGroupViewModel? _selectedGroup;

        public ObservableCollection<EffectGroupViewModel> Groups { get; } = new ObservableCollection<EffectGroupViewModel>();
        public ObservableCollection<string> AvailableEffects { get; } = new ObservableCollection<string>();
        /// <summary>
        /// Working copy of the selected group's effects; edits here reach the group only through
        /// the SelectedGroup setter or SaveChanges.
        /// </summary>
        public ObservableCollection<string> EffectsInSelectedGroup { get; } = new ObservableCollection<string>();

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string EffectsInGroupHeader
        {
            get => _effectsInGroupHeader;
            set
            {
                _effectsInGroupHeader = value;
                OnPropertyChanged(nameof(EffectsInGroupHeader));
            }
        }

        public EffectGroupViewModel? SelectedGroup
        {
            get => _selectedGroup;
            set
            {
                if (_selectedGroup == value) return;

                // Flush the working list into the group being left before the lists are rebuilt,
                // so moves made while it was selected survive the switch.
                if (_selectedGroup != null)
                {
                    _selectedGroup.TransitionNames = new ObservableCollection<string>(EffectsInSelectedGroup);
                }

                _selectedGroup = value;
                OnPropertyChanged(nameof(SelectedGroup));

                UpdateEffectLists();

                if (_selectedGroup != null)
                {
                    EffectsInGroupHeader = string.Format(Strings.Label_EffectsInGroup, _selectedGroup.Name);
                }
                else
                {
                    // With no group selected, the '{0}' placeholder, quotes included, is replaced
                    // by an ellipsis instead of being formatted.
                    EffectsInGroupHeader = Strings.Label_EffectsInGroup.Replace("'{0}'", "...");
                }
            }
        }

        public EffectGroupManagerViewModel(EffectGroupService effectGroupService)
        {
            _effectGroupService = effectGroupService;
            _masterEffectList = Enum.GetNames(typeof(TransitionType)).OrderBy(name => name).ToList();
            LoadGroups();
        }

        private void LoadGroups()
        {
            Groups.Clear();
            foreach (var name in _effectGroupService.GetEffectGroupNames())
            {
                // Names for which the service returns null are skipped rather than shown as empty
                // groups.
                var group = _effectGroupService.LoadEffectGroup(name);
                if (group != null)
                {
                    Groups.Add(new EffectGroupViewModel(group));
                }
            }
            // Selecting the first group runs the setter, which fills both lists and the header;
            // with no groups the same work is done by hand.
            if (Groups.Any())
            {
                SelectedGroup = Groups.First();
            }
            else
            {
                UpdateEffectLists();
                EffectsInGroupHeader = Strings.Label_EffectsInGroup.Replace("'{0}'", "...");
            }
        }

        private void UpdateEffectLists()
        {
            AvailableEffects.Clear();
            EffectsInSelectedGroup.Clear();
            if (SelectedGroup == null) return;

            // Membership is case-sensitive, and a group name that is not a TransitionType still
            // shows in the group list but never in the available one; the available list keeps
            // master order, so it comes out sorted.
            var includedEffectsSet = new HashSet<string>(SelectedGroup.TransitionNames);
            foreach (var effect in _masterEffectList)
            {
                if (!includedEffectsSet.Contains(effect))
                {
                    AvailableEffects.Add(effect);
                }
            }
            foreach (var effect in SelectedGroup.TransitionNames.OrderBy(n => n))
            {
                EffectsInSelectedGroup.Add(effect);
            }
        }

        public void AddEffects(IList? selectedItems)
        {
            if (SelectedGroup == null || selectedItems == null) return;
            // Snapshot the selection first, because removing items from the bound list can change
            // the selected-items list being enumerated.
            var itemsToMove = selectedItems.Cast<string>().ToList();
            foreach (var item in itemsToMove)
            {
                AvailableEffects.Remove(item);
                EffectsInSelectedGroup.Add(item);
            }
            // Only the destination needs re-sorting; removals leave the source in order.
            SortCollection(EffectsInSelectedGroup);
        }

        public void RemoveEffects(IList? selectedItems)
        {
            if (SelectedGroup == null || selectedItems == null) return;
            var itemsToMove = selectedItems.Cast<string>().ToList();
            foreach (var item in itemsToMove)
            {
                EffectsInSelectedGroup.Remove(item);
                AvailableEffects.Add(item);
            }
            SortCollection(AvailableEffects);
        }

        private void SortCollection(ObservableCollection<string> collection)
        {
            // Rebuilds in place rather than replacing the instance, because the collection
            // properties are get-only and the bound object must stay the same.
            var sortedItems = collection.OrderBy(i => i).ToList();
            collection.Clear();
            foreach (var item in sortedItems) collection.Add(item);
        }

        // --- Methods called by the Window for Group Management ---

        public void AddNewGroup(string newName, Window owner)
        {
            if (string.IsNullOrWhiteSpace(newName)) return;
            // The duplicate check ignores case, so 'Fade' is refused when 'fade' exists; the new
            // group reaches storage only at SaveChanges.
            if (Groups.Any(g => g.Name.Equals(newName, StringComparison.OrdinalIgnoreCase)))
            {
                MessageBox.Show(owner, Strings.Message_GroupNameExists, Strings.MessageBox_Title_GroupNameExists, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var newGroupVm = new EffectGroupViewModel(new EffectGroup { Name = newName });
            Groups.Add(newGroupVm);
            SelectedGroup = newGroupVm;
        }

        public void RenameSelectedGroup(string newName, Window owner)
        {
            // Entering exactly the current name does nothing.
            if (SelectedGroup == null || string.IsNullOrWhiteSpace(newName) || newName == SelectedGroup.Name) return;
            // Excluding the selected group lets a case-only rename such as 'fade' to 'Fade' pass,
            // while a clash with any other group is refused.
            if (Groups.Any(g => g.Name.Equals(newName, StringComparison.OrdinalIgnoreCase) && g != SelectedGroup))
            {
                MessageBox.Show(owner, Strings.Message_GroupNameExists, Strings.MessageBox_Title_GroupNameExists, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            SelectedGroup.Name = newName;
            EffectsInGroupHeader = string.Format(Strings.Label_EffectsInGroup, SelectedGroup.Name);
        }

        public void DeleteSelectedGroup(Window owner)
        {
            if (SelectedGroup == null) return;
            var result = MessageBox.Show(owner, string.Format(Strings.Message_ConfirmDeleteGroup, SelectedGroup.Name), Strings.Title_ConfirmDelete, MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (result == MessageBoxResult.Yes)
            {
                // Storage is keyed by OriginalName, so a group renamed but not yet saved is
                // deleted under its stored name, immediately rather than at SaveChanges.
                var originalName = SelectedGroup.OriginalName;
                Groups.Remove(SelectedGroup);
                _effectGroupService.DeleteEffectGroup(originalName);
                // Falls back to the first remaining group, or null when none is left, which clears
                // both lists.
                SelectedGroup = Groups.FirstOrDefault();
            }
        }

        public void SaveChanges()
        {
            if (SelectedGroup != null)
            {
                // Flush pending moves for the current group, since the setter only does this on a
                // selection change.
                SelectedGroup.TransitionNames = new ObservableCollection<string>(EffectsInSelectedGroup);
            }

            var oldNames = _effectGroupService.GetEffectGroupNames();
            var newNames = new HashSet<string>(Groups.Select(g => g.Name), StringComparer.OrdinalIgnoreCase);
            foreach (var oldName in oldNames)
            {
                // Stored groups whose names no longer match any current group, ignoring case, are
                // deleted; this covers groups removed or renamed to a different name.
                if (!newNames.Contains(oldName))
                {
                    _effectGroupService.DeleteEffectGroup(oldName);
                }
            }

            foreach (var groupVm in Groups)
            {
                // Catches renames the first loop misses: renaming 'fade' to 'Fade' leaves 'fade'
                // in newNames case-insensitively, so the old entry is deleted here before 'Fade'
                // is saved.
                if (groupVm.OriginalName != groupVm.Name && oldNames.Contains(groupVm.OriginalName))
                {
                    _effectGroupService.DeleteEffectGroup(groupVm.OriginalName);
                }

                var model = new EffectGroup { Name = groupVm.Name, TransitionNames = groupVm.TransitionNames.ToList() };
                _effectGroupService.SaveEffectGroup(model);
                groupVm.UpdateOriginalName();
            }
        }
    }
}
