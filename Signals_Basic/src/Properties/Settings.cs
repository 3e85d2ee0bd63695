using System.Configuration;

namespace Signals_Basic.Properties
{
    internal sealed partial class Settings
    {
        public Settings()
        {
            // Mono saves a setting that still holds its default as an empty value, which reads
            // back as nothing on the next start: every value is stored as set before saving.
            SettingsSaving += delegate
            {
                foreach (SettingsProperty property in Properties)
                {
                    PropertyValues[property.Name].PropertyValue = this[property.Name];
                }
            };
        }
    }
}
