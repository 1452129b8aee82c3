namespace MSL240Calc.MSL240Calc
{
    /// <summary>
    /// Names of the values that LineCalculate works out; each name is also the element name under
    /// RESULT in the saved XML.
    /// </summary>
    public enum ParamNames
    {
        LengthMaxStandartCase,
        LengthMaxWorstCase,
        CurrentTotal,
        BitStrettoUsFisso,
        CurrentLevelMa,
        VoltageMaxDropAnswWindow,
        MaxDelayRC,
        TauPerKm,
        LengthMaxDueToRC,
        CapacitanceLoad,
        ImpendanceTotalDeviceIsolators,
        BitWide,
        TotalLowTime,
        VoltageDropDevice,
        VoltageMinAtDevice,
        LengthMaxDueToLoad,
        LengthMaxDueToLoadWorstCase
    }
}
