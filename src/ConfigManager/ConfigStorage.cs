namespace ConfigManager;

/// <summary>
/// The configurations that the library's caller sets; each stays null until then.
/// </summary>
public static class ConfigStorage
{
    public static PluginConfig PluginConfig { get; set; }

    public static FpsConfig FpsConfig { get; set; }
}
