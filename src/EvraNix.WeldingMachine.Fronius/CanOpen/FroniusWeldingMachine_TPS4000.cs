/*
 * Drives a TPS 4000 over a CAN bus on the shared background cycle. Each setpoint signal is built
 * with a callback that queues a write to its CANopen object. Each cycle's Exchange writes the
 * welding-start bit, then reads the arc-on bit, current, voltage and wire feed into the base
 * signals. SetBetriebsart refuses a mode change while welding.
 */
using EvraNix.Drawing;
using EvraNix.Signals;
using RocketWelder.SDK.Abstractions;

namespace EvraNix.WeldingMachine.Fronius.CanOpen;

/// <summary>The TPS 4000's operating modes (Betriebsarten).</summary>
public enum FroniusBetriebsart { StandardSynergic, PulsedSynergic, Job, ParameterIntern, Manual, CcCv, TigWig, Cmt }

/// <summary>
/// Fronius TPS 4000 on its CAN interface. The operating mode and the setpoints are commanded only;
/// the operating mode cannot change while welding.
/// </summary>
public sealed class FroniusWeldingMachine_TPS4000 : FroniusWeldingMachine
{
    /// <summary>
    /// Each address packs index and subindex through CanObject, so 0x6411:2 becomes 0x641102; the
    /// trailing comments give each raw value's scaling.
    /// </summary>
    public static readonly int ControlObject = CanObject(0x6400, 1);       // b0 welding start
    public static readonly int BetriebsartObject = CanObject(0x6401, 1);
    public static readonly int PowerObject = CanObject(0x6411, 1);         // x10 %
    public static readonly int ArcLengthObject = CanObject(0x6411, 2);     // x10 %
    public static readonly int DynamicsObject = CanObject(0x6411, 3);      // x10 %
    public static readonly int BurnbackObject = CanObject(0x6411, 4);      // ms
    public static readonly int StatusObject = CanObject(0x6420, 1);        // b0 arc on
    public static readonly int CurrentObject = CanObject(0x6421, 1);       // x10 A
    public static readonly int VoltageObject = CanObject(0x6421, 2);       // x10 V
    public static readonly int WireFeedObject = CanObject(0x6421, 3);      // mm/min

    public FroniusWeldingMachine_TPS4000(DeviceId id, IFroniusBus bus, TimeSpan? pollInterval = null)
        : base(id, bus, pollInterval)
    {
        // The enum's ordinal is sent, StandardSynergic as 0 through Cmt as 7, so reordering the
        // enum changes what the welder receives.
        Betriebsart = new(v => Queue(BetriebsartObject, (int)v));
        WeldingPower = new(v => Queue(PowerObject, Tenths(v)));
        ArcLengthCorrection = new(v => Queue(ArcLengthObject, Tenths(v)));
        Dynamics = new(v => Queue(DynamicsObject, Tenths(v)));
        // Burnback goes as whole milliseconds, rounded to even on a midpoint, so 0.0456 s is sent
        // as 46.
        Burnback = new(v => Queue(BurnbackObject, (int)Math.Round(v.TotalMilliseconds)));
        Start();
    }

    /// <summary>The CANopen object index:subindex as a bus address.</summary>
    public static int CanObject(int index, int subindex) => index << 8 | subindex;

    public Signal<FroniusBetriebsart> Betriebsart { get; }
    public Signal<float> WeldingPower { get; }
    public Signal<float> ArcLengthCorrection { get; }
    public Signal<float> Dynamics { get; }
    public Signal<TimeSpan> Burnback { get; }

    /// <exception cref="InvalidOperationException">While welding.</exception>
    public void SetBetriebsart(FroniusBetriebsart mode)
    {
        // On is false for a signal with no value yet, so only a commanded start or a reported arc
        // blocks the change.
        if (On(WeldingStartSignal) || On(ProcessActiveSignal))
            throw new InvalidOperationException("The operating mode cannot change while welding.");
        Betriebsart.Set(mode);
    }

    protected override void Exchange()
    {
        Write(ControlObject, Bits(On(WeldingStartSignal)));
        // Each input publishes only when its read returns a value: a refused read keeps the old
        // value, and no answer throws so the cycle marks the welder offline.
        Input(ProcessActiveSignal, StatusObject, r => (r & 1) != 0);
        // Raw tenths, so 1234 becomes 123.4 A.
        Input(CurrentSignal, CurrentObject, r => Amps<float>.From(r / 10f));
        Input(WeldingVoltageSignal, VoltageObject, r => Volts<float>.From(r / 10f));
        Input(WireFeedSpeedSignal, WireFeedObject, r => Speed<float>.From(r));
    }
}
