// Stand-in for a Fronius TPS 4000 welder on its CAN interface (a device, not rebuilt here).
using T = EvraNix.WeldingMachine.Fronius.CanOpen.FroniusWeldingMachine_TPS4000;

namespace EvraNix.WeldingMachine.Fronius.StandIns;

public sealed class Tps4000Welder : StandInWelder
{
    public Tps4000Welder() => Start();

    protected override void Cycle(IReadOnlyList<(int Address, int Value)> written)
    {
        var arc = ControlBit(T.ControlObject, 0);
        var power = Received(T.PowerObject) ?? 500;
        var current = 300 + power * 5;
        Image[T.StatusObject] = arc ? 1 : 0;
        Image[T.CurrentObject] = arc ? current : 0;
        Image[T.VoltageObject] = arc ? 140 + current / 20 + (Received(T.ArcLengthObject) ?? 0) / 10 : 0;
        Image[T.WireFeedObject] = arc ? power * 20 : 0;
    }
}
