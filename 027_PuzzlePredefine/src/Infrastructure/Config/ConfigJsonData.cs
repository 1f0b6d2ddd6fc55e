namespace Predefine.Domains.Infrastructure.ConfigData
{
    /// <summary>
    /// Base of the settings classes a config store keeps as JSON.
    /// </summary>
    public class ConfigJsonData
    {
    }
}
