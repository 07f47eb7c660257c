/*
 * Enumerations for app mode, info display, GPS state and visual style. Aliases share values:
 * Default equals Weather, ShortInfo equals ActiveVariablesShort and line equals plot.
 */
namespace GaldeMex
{
    public enum SquidMode { Weather = 0, Default = Weather, FollowBoat, RouteEdit }

    public enum InfoMode { ActiveVariablesShort, ActiveVariables, AllVariables, Nothing, Unknown, AllModels, ShortInfo = ActiveVariablesShort }

    public enum InfoType { WP, Lat, Lng, TTG, Dist, DistEnd, COG, SOG, TWS, TWD, TWA, AWS, AWD, AWA, Polar, Models, Departure, ETA, Duration, DistTot, FileName, BTW, DeltaDist }

    public enum GPSMode { Unknown, None, GPS }

    public enum VisualStyle { none, plot, line = plot, bar, colors, numeric }
}
