using Microsoft.Data.Sqlite;
namespace Xadrez.Tests;

public class SavedGameStoreTests {
    static string TempDb() => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

    [Fact]
    public void SaveListTakeDeleteAndLoad() {
        var store = new SavedGameStore(TempDb());
        long first = store.Save(GameTests.Play(true, "e2e4"), " primeira "), second = store.Save(GameTests.Play(false, "d2d4 d7d5"), "");
        var list = store.List();
        Assert.Equal(new[] { second, first }, list.Select(e => e.Id));
        Assert.Equal(("primeira", 1, "Vez do computador, com as pretas."), (list[1].Description, list[1].Moves, list[1].Status));
        Assert.Equal(new[] { "d2d4", "d7d5" }, store.Load(second).UciMoves);
        Assert.Equal(new[] { "e2e4" }, store.Take(first).UciMoves);
        Assert.Throws<InvalidDataException>(() => store.Take(first));
        Assert.True(store.Delete(second));
        Assert.False(store.Delete(second));
        Assert.Empty(store.List());
    }

    [Fact]
    public void NewerDatabaseIsRefused() {
        var path = TempDb();
        using (var c = new SqliteConnection($"Data Source={path};Pooling=False")) {
            c.Open();
            using var x = c.CreateCommand();
            x.CommandText = "PRAGMA user_version=2";
            x.ExecuteNonQuery();
        }
        Assert.Throws<InvalidDataException>(() => new SavedGameStore(path).List());
    }
}
