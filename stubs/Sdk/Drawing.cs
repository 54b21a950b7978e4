// Stand-in for the maker's EvraNix.Drawing package (served by no registry): typed units.
// Speed is in mm/min.
namespace EvraNix.Drawing;

public readonly record struct Amps<T>(T Value) where T : struct
{
    public static Amps<T> From(T value) => new(value);
    public static explicit operator T(Amps<T> amps) => amps.Value;
}

public readonly record struct Volts<T>(T Value) where T : struct
{
    public static Volts<T> From(T value) => new(value);
    public static explicit operator T(Volts<T> volts) => volts.Value;
}

public readonly record struct Speed<T>(T Value) where T : struct
{
    public static Speed<T> From(T value) => new(value);
    public static explicit operator T(Speed<T> speed) => speed.Value;
}
