namespace EvraNix.WeldingMachine.Fronius;

/// <summary>How the welder answered one exchange.</summary>
public enum BusStatus { Ok, NoAnswer, Refused }

/// <summary>
/// The welder's process image as a driver reads and writes it: Modbus-style registers, or for the
/// TPS 4000 its CANopen objects, addressed index &lt;&lt; 8 | subindex. Reading an output returns the value
/// the welder applied.
/// </summary>
public interface IFroniusBus
{
    BusStatus Read(int address, out int value);
    BusStatus Write(int address, int value);
}
