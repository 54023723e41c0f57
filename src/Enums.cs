namespace BlackBoxReborn;

/// <summary>Language of the panel and the monitor; Auto follows the game's locale.</summary>
public enum UiLanguage
{
    Auto,
    English,
    Spanish,
}

/// <summary>When the value left on the map shows beside the haul goal.</summary>
public enum RemainingValueMode
{
    Off,
    InTruck,
    Always,
}
