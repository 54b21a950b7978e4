// Stand-in for a Fronius iWave welder (a device, not rebuilt here). It powers up with an error that
// Error quit clears.
using R = EvraNix.WeldingMachine.Fronius.FroniusIWaveRegisterMap;

namespace EvraNix.WeldingMachine.Fronius.StandIns;

public sealed class IWaveWelder : StandInWelder
{
    public const int PowerUpError = 1601;

    private int _error = PowerUpError, _cycles;
    private bool _errorQuit;
    private double _wirePositionMm;

    public IWaveWelder() => Start();

    protected override void Written(int address, int value)
    {
        if (address == R.ControlWord && (value >> R.ErrorQuitBit & 1) != 0) _errorQuit = true;
    }

    protected override void Cycle(IReadOnlyList<(int Address, int Value)> written)
    {
        if (_errorQuit) (_error, _errorQuit) = (0, false);
        var mode = (FroniusIWaveWorkingMode)Setpoint(R.WorkingModeRegister, (int)FroniusIWaveWorkingMode.TwoStepCharacteristic);
        var characteristic = mode is FroniusIWaveWorkingMode.TwoStepCharacteristic or FroniusIWaveWorkingMode.SpecialTwoStepCharacteristics;
        var manual = mode == FroniusIWaveWorkingMode.MigStandardManualTwoStep;
        var job = mode == FroniusIWaveWorkingMode.Job;
        var arc = Bit(R.WeldingStartBit) && _error == 0 && !Bit(R.WeldingSimulationBit) && (characteristic || manual || job);
        var wire = job ? 8000 + Setpoint(R.PowerCorrection, 0) * 8 : Setpoint(R.WireFeedSetpoint, 0);
        var current = arc ? 400 + wire / 5 : 0;
        var voltage = !arc ? 0 : manual ? Setpoint(R.VoltageSetpoint, 0) : 140 + current / 20 + Setpoint(R.ArcLengthCorrection, 0) / 10;
        var feeding = arc ? wire : Bit(R.WireForwardBit) ? 5000 : Bit(R.WireBackwardBit) ? -5000 : 0;
        _wirePositionMm += feeding * CyclePeriod.TotalMinutes;
        _cycles++;

        bool[] flags =
        [
            _cycles / 10 % 2 == 1, _error == 0, false, arc, arc, arc, arc, false, false, arc, false,
            characteristic || job, false, false, false, _error != 0,
        ];
        Image[R.StatusWord] = flags.Select((on, bit) => on ? 1 << bit : 0).Sum();
        Image[R.ErrorNumber] = _error;
        Image[R.WarningNumber] = 0;
        Image[R.FunctionStatus] = !arc ? 0 : wire > 10000 ? 2 : 1;
        Image[R.SafetyStatus] = 0;
        Image[R.Process] = characteristic || job ? 2 : manual ? 3 : 0;
        Image[R.ActiveProcessline] = Setpoint(R.ProcesslineSelection, 0) % 2;
        Image[R.CurrentActual] = current;
        Image[R.VoltageActual] = voltage;
        Image[R.WireFeedActual] = Math.Abs(feeding);
        Image[R.MotorCurrentM1] = feeding != 0 ? 150 : 0;
        Image[R.MotorCurrentM1 + 1] = arc ? 80 : 0;
        Image[R.MotorCurrentM1 + 2] = 0;
        Image[R.Resistance] = arc ? voltage * 10000 / current : 0;
        Image[R.WirePosition] = (int)Math.Round(_wirePositionMm * 100);
        Image[R.WireBufferLevel] = 50;
        Image[R.AvcVoltage] = voltage;
    }

    private bool Bit(int bit) => ControlBit(R.ControlWord, bit);

    private int Setpoint(int address, int fallback) => Received(address) ?? fallback;
}
