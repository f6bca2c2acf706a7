namespace Xadrez.Tests;

public class SmokeTests {
    [Fact]
    public void StoreOpens() {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        Assert.Empty(new SavedGameStore(path).List());
        using var f = new Form();
        f.Show();
    }
}
