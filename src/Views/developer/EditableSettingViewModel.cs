/*
 * Wraps one settings property found by reflection so it can be edited as a loosely typed value.
 * The initial value is stored as given. Every later assignment to Value is converted to the
 * property's type, and the stored value only changes when that conversion succeeds.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Globalization;
using SlideImageShow.Resources;

namespace SlideImageShow.Views.Developer
{
    public class EditableSettingViewModel : INotifyPropertyChanged
    {
        private object _value;

        public string Name { get; }
        public string Description { get; }
        public Type PropertyType { get; }

        public object Value
        {
            get => _value;
            set
            {
                if (TryConvertValue(value, out var convertedValue))
                {
                    _value = convertedValue;
                }
                // Raised even after a failed conversion, so a binding reads back and shows the old
                // value again.
                OnPropertyChanged(nameof(Value));
            }
        }

        public EditableSettingViewModel(PropertyInfo prop, object initialValue)
        {
            Name = prop.Name;
            // Looks up the resource "SettingDesc_" plus the property name. A missing entry falls
            // back to the fixed text.
            Description = Strings.ResourceManager.GetString("SettingDesc_" + prop.Name) ?? "Keine Beschreibung verfügbar.";
            PropertyType = prop.PropertyType;
            _value = initialValue;
        }

        private bool TryConvertValue(object newValue, out object convertedValue)
        {
            // Every failure path returns the current value through the out parameter.
            convertedValue = _value;

            if (newValue == null)
            {
                // Null is refused for non-nullable value types such as int, but accepted for int?
                // and for reference types.
                if (PropertyType.IsValueType && Nullable.GetUnderlyingType(PropertyType) == null)
                {
                    return false;
                }
                convertedValue = null;
                return true;
            }

            // For int? the target is int, because Convert.ChangeType cannot produce a Nullable
            // type directly.
            var targetType = Nullable.GetUnderlyingType(PropertyType) ?? PropertyType;
            try
            {
                if (targetType.IsEnum)
                {
                    // Parsing ignores case, so "fade" would match a member named Fade.
                    if (Enum.TryParse(targetType, newValue.ToString(), true, out var enumVal))
                    {
                        convertedValue = enumVal;
                        return true;
                    }
                }
                else
                {
                    // Invariant culture makes "1.5" read as one and a half whatever the UI culture
                    // is. A value like "abc" for an int throws, and the catch turns that into a
                    // failure.
                    convertedValue = Convert.ChangeType(newValue, targetType, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch { return false; }
            return false;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
