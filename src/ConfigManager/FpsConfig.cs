/*
 * Holds a server address and three credentials, each null until set.
 */
namespace ConfigManager;

public class FpsConfig
{
    public string Server { get; set; }

    public string ApiKey { get; set; }

    public string UserToken { get; set; }

    public string MachineToken { get; set; }
}
