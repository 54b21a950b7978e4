namespace EvraNix.WeldingMachine.Fronius.Tests;

static class Wait
{
    /// <summary>Polls until <paramref name="condition"/> holds; fails after five seconds.</summary>
    public static async Task Until(Func<bool> condition)
    {
        var deadline = DateTime.UtcNow.AddSeconds(5);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < deadline, "timed out");
            await Task.Delay(10);
        }
    }
}
