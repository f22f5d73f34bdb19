using System.Configuration;

namespace cyreVex.ServerDataAddIn.Properties
{
    internal sealed partial class Settings
    {
        /// <summary>
        /// Mono saves a setting that was not changed as an empty value, so every setting is set to
        /// its own value before the user settings are saved.
        /// </summary>
        public override void Save()
        {
            foreach (SettingsProperty property in this.Properties)
            {
                this[property.Name] = this[property.Name];
            }
            base.Save();
        }
    }
}
