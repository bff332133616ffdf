/*
 * Names four string keys for agent settings: the live tile URL, the app tile, the disable switch
 * and the market.
 */
namespace BackgroundServices
{
    public static class BackgroundServiceConstants
    {
        public const string LiveTileUrlSettingName = "AGENT-LIVETILEURL";
        public const string AppTileSettingName = "AGENT-APPTTILE";
        public const string DisableAgentSettingName = "AGENT-DISABED";
        public const string AgentMarketSettingName = "AGENT-MARKET";
    }
}
