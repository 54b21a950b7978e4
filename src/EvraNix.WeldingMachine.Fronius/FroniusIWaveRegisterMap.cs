namespace EvraNix.WeldingMachine.Fronius;

/// <summary>One value of a welder's enumerated status register and its operator label.</summary>
public sealed record EnumOption(int Value, string Label);

/// <summary>The iWave's working modes, as commanded in <see cref="FroniusIWaveRegisterMap.WorkingModeRegister"/>.</summary>
public enum FroniusIWaveWorkingMode
{
    InternalParameterSelection, SpecialTwoStepCharacteristics, Job, TwoStepCharacteristic, MigStandardManualTwoStep,
    Idle, StopCoolantPump, RlMeasurement,
}

/// <summary>The iWave's Standard Image: output and input registers and the decoded status values.</summary>
public static class FroniusIWaveRegisterMap
{
    // Outputs.
    public const int ControlWord = 0x0000;
    public const int WeldingStartBit = 0, GasBit = 1, ErrorQuitBit = 2, TorchBlowOutBit = 3, WireForwardBit = 4,
        WireBackwardBit = 5, TouchSensingBit = 6, TeachModeBit = 7, WeldingSimulationBit = 8;
    public const int WorkingModeRegister = 0x0001;
    public const int JobNumber = 0x0002;
    public const int WireFeedSetpoint = 0x0003;         // mm/min
    public const int PowerCorrection = 0x0004;          // x10 %
    public const int ArcLengthCorrection = 0x0005;      // x10 %
    public const int VoltageSetpoint = 0x0006;          // x10 V
    public const int PulseDynamicCorrection = 0x0007;   // x10 %
    public const int Dynamic = 0x0008;                  // x10 %
    public const int WeldingSpeed = 0x0009;             // mm/min
    public const int ProcesslineSelection = 0x000A;
    public const int TwinMode = 0x000B;
    public const int SeamNumber = 0x000C;

    // Inputs.
    /// <summary>Bits in <see cref="FroniusIWaveWeldingMachine"/>'s status-flag order, heartbeat first.</summary>
    public const int StatusWord = 0x0100;
    public const int HeartbeatBit = 0, PowerSourceReadyBit = 1, WarningBit = 2, ProcessActiveBit = 3, CurrentFlowBit = 4,
        ArcStableBit = 5, MainCurrentBit = 6, TouchSignalBit = 7, CollisionboxActiveBit = 8, RobotMotionReleaseBit = 9,
        WireStickBit = 10, CharacteristicValidBit = 11, CommandValueOutOfRangeBit = 12, CorrectionOutOfRangeBit = 13,
        LimitSignalBit = 14, SystemNotReadyBit = 15;
    public const int ErrorNumber = 0x0101;
    public const int WarningNumber = 0x0102;
    public const int FunctionStatus = 0x0103;
    public const int SafetyStatus = 0x0104;
    public const int Process = 0x0105;
    public const int ActiveProcessline = 0x0106;
    public const int CurrentActual = 0x0110;            // x10 A
    public const int VoltageActual = 0x0111;            // x10 V
    public const int WireFeedActual = 0x0112;           // mm/min
    public const int MotorCurrentM1 = 0x0113;           // x100 A, M2 and M3 follow
    public const int Resistance = 0x0116;               // x10 mOhm
    public const int WirePosition = 0x0117;             // x100 mm
    public const int WireBufferLevel = 0x0118;          // %
    public const int AvcVoltage = 0x0119;               // x10 V

    public static EnumOption[] FunctionStatusOptions { get; } =
        [new(0, "Free arc"), new(1, "Short arc"), new(2, "Long arc")];

    public static EnumOption[] SafetyStatusOptions { get; } =
        [new(0, "Safe"), new(1, "Safety stop"), new(2, "Emergency stop")];

    public static EnumOption[] ProcessBitOptions { get; } =
    [
        new(0, "None"), new(1, "MIG/MAG pulse synergic"), new(2, "MIG/MAG standard synergic"),
        new(3, "MIG/MAG standard manual"), new(4, "CMT"), new(5, "TIG"),
    ];

    public static EnumOption[] ProcesslineOptions { get; } =
        [new(0, "Processline 1"), new(1, "Processline 2"), new(2, "Processline 3")];
}
