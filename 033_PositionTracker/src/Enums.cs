namespace PositionTracker
{
    /// <summary>The Greeks and values a total or classification alarm watches (MonitorTotal rows).</summary>
    public enum TotalMonitorClassification
    {
        Non,
        DDelta,
        DGamma,
        DTheta,
        DVega,
        DRho,
        OpenPL,
        TimeValue,
        LongTimeValue,
        ShortTimeValue,
    }

    /// <summary>
    /// The rankings of the detail alarm. The numbers are the codes the saved setting
    /// "PositionTracker_DetailModifySetting" holds (SaveDetailMonitor/RestoreDetailMonitor).
    /// </summary>
    public enum DetailMonitorClassification
    {
        Non = -1,
        PositionDataRank = 0,
        DDetlaRank = 1,
        DGammaRank = 2,
        DThetaRank = 3,
        DVegaRank = 4,
        DTimeValueRank = 5,
        TheoryPLRank = 6,
    }

    /// <summary>The classification filter of the summaries.</summary>
    public enum CombinClassification
    {
        Non,
    }

    /// <summary>How a cell counts in the calculator (ComputeTool).</summary>
    public enum OperationCal
    {
        Non,
        Nothing,
        Addition,
        Subtraction,
    }

    /// <summary>A position's kind as the grids show it; an option with no call/put side stays Undefined.</summary>
    public enum PosSymbolType
    {
        Undefined,
        Stock,
        Futures,
        OptionsCall,
        OptionsPut,
    }
}
