namespace SquidShared
{
    /// <summary>
    /// Influence le rendu et les unités affichées
    /// </summary>
    public enum VariableFamily: int
    {
        Wind,
        Pressure,
        Temp,
        Current,
        Direction,
        DirectGradient,
        Height,
        None
    }

    /// <summary>
    /// Description du rendu 
    /// </summary>

    public enum VariableRepresentation :int {
        Barb,
        IsoLine,
        DirectGradient,
        Direction,
        Current,
        StreamLines,
        DynamicStream
}
}
