/*
 * Holds the single extended-logging switch, which is off in a new instance.
 */
namespace ConfigManager;

public class PluginConfig
{
    public bool IsEnabledExtendedLogging { get; set; }
}
