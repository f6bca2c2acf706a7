using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Data.Sqlite;

namespace Xadrez;

public sealed record SavedGameEntry(long Id, DateTimeOffset SavedAt, string Description, string PlayerName, Level Level, bool HumanWhite, int Moves, string Status)
{
    /// <summary>
    /// An empty description is shown as a fixed placeholder.
    /// </summary>
    public override string ToString() => $"{SavedAt.ToLocalTime():dd/MM/yyyy HH:mm:ss} — {(Description.Length==0 ? "Sem descrição" : Description)} — {PlayerName} — {Level} — {(HumanWhite ? "Brancas" : "Pretas")} — {Moves} lances — {Status}";
}
public sealed class SavedGameStore(string path)
{
    public string DatabasePath { get; } = Path.GetFullPath(path);
    private SqliteConnection Open()
    {
        // Schema version 0 means a new file, so the table is created and user_version set to 1 in
        // one transaction; any version above 1 is refused rather than read with an older layout.
        // On failure the connection is disposed before rethrowing, so callers only ever receive an
        // open one.
        Directory.CreateDirectory(Path.GetDirectoryName(DatabasePath)!); var b=new SqliteConnectionStringBuilder{DataSource=DatabasePath,Pooling=false,DefaultTimeout=5}; var c=new SqliteConnection(b.ToString()); try{c.Open(); using var p=c.CreateCommand(); p.CommandText="PRAGMA user_version"; var v=Convert.ToInt64(p.ExecuteScalar(), CultureInfo.InvariantCulture); if(v>1) throw new InvalidDataException("Este banco de partidas foi criado por uma versão mais recente do jogo."); if(v==0) { using var t=c.BeginTransaction(); using var x=c.CreateCommand(); x.Transaction=t; x.CommandText="CREATE TABLE IF NOT EXISTS saved_games (\n    id INTEGER PRIMARY KEY AUTOINCREMENT,\n    saved_at_utc TEXT NOT NULL,\n    description TEXT NOT NULL,\n    player_name TEXT NOT NULL,\n    level INTEGER NOT NULL,\n    human_white INTEGER NOT NULL,\n    move_count INTEGER NOT NULL,\n    status TEXT NOT NULL,\n    state_json TEXT NOT NULL\n);\nPRAGMA user_version=1;"; x.ExecuteNonQuery(); t.Commit(); } return c; } catch { c.Dispose(); throw; }
    }
    public long Save(Game game, string description)
    {
        // The exported state is imported once before writing, so a state that cannot be read back
        // throws here and nothing is stored. The insert and last_insert_rowid run in one
        // transaction, so the returned id is this row's.
        var d=(description ?? "").Trim(); if(d.Length>1000) throw new ArgumentException("A descrição pode ter até 1000 caracteres."); var s=game.Export(); Game.Import(s); using var c=Open(); using var t=c.BeginTransaction(); using var x=c.CreateCommand(); x.Transaction=t; x.CommandText="INSERT INTO saved_games(saved_at_utc,description,player_name,level,human_white,move_count,status,state_json)\nVALUES($at,$description,$player,$level,$white,$moves,$status,$state);\nSELECT last_insert_rowid();"; x.Parameters.AddWithValue("$at", DateTimeOffset.UtcNow.ToString("O",CultureInfo.InvariantCulture)); x.Parameters.AddWithValue("$description", d); x.Parameters.AddWithValue("$player", game.PlayerName); x.Parameters.AddWithValue("$level",(int)game.Level); x.Parameters.AddWithValue("$white", game.HumanWhite?1:0); x.Parameters.AddWithValue("$moves", game.UciMoves.Count); x.Parameters.AddWithValue("$status", game.Status()); x.Parameters.AddWithValue("$state", s); var id=Convert.ToInt64(x.ExecuteScalar(), CultureInfo.InvariantCulture); t.Commit(); return id;
    }
    public IReadOnlyList<SavedGameEntry> List()
    {
        // Timestamps are round-trip UTC text of one fixed format, so text order matches time
        // order; equal times fall back to the newer id.
        using var c=Open(); using var x=c.CreateCommand(); x.CommandText="SELECT id,saved_at_utc,description,player_name,level,human_white,move_count,status FROM saved_games ORDER BY saved_at_utc DESC,id DESC"; using var r=x.ExecuteReader(); var list=new List<SavedGameEntry>(); while(r.Read()) list.Add(new SavedGameEntry(r.GetInt64(0), DateTimeOffset.Parse(r.GetString(1),CultureInfo.InvariantCulture), r.GetString(2), r.GetString(3), (Level)r.GetInt32(4), r.GetInt32(5)!=0, r.GetInt32(6), r.GetString(7))); return list;
    }
    public Game Load(long id)
    {
        // A missing id or a non-text value gives the same not-found error; states over 2,000,000
        // characters are rejected before import.
        using var c=Open(); using var x=c.CreateCommand(); x.CommandText="SELECT state_json FROM saved_games WHERE id=$id"; x.Parameters.AddWithValue("$id",id); if(x.ExecuteScalar() is not string s) throw new InvalidDataException("Esta partida não foi encontrada no banco."); if(s.Length>2000000) throw new InvalidDataException("O registro da partida é grande demais."); return Game.Import(s);
    }
    /// <summary>
    /// Reading, importing and deleting share one transaction: if the state cannot be imported or
    /// the row is already gone, nothing is committed and the save stays in the catalogue.
    /// </summary>
    public Game Take(long id) { using var c=Open(); using var t=c.BeginTransaction(); using var x=c.CreateCommand(); x.Transaction=t; x.CommandText="SELECT state_json FROM saved_games WHERE id=$id"; x.Parameters.AddWithValue("$id", id); var s=x.ExecuteScalar() as string; if(s is null) throw new InvalidDataException("Esta partida não foi encontrada no banco."); if(s.Length > 2000000) throw new InvalidDataException("O registro da partida é grande demais."); var game=Game.Import(s); using(var d=c.CreateCommand()) { d.Transaction=t; d.CommandText="DELETE FROM saved_games WHERE id=$id"; d.Parameters.AddWithValue("$id", id); if(d.ExecuteNonQuery()!=1) throw new InvalidDataException("Não foi possível retirar a partida do catálogo."); t.Commit(); return game; } }
    /// <summary>
    /// Returns false when no row had that id; the state is not read.
    /// </summary>
    public bool Delete(long id) { using var c=Open(); using var x=c.CreateCommand(); x.CommandText="DELETE FROM saved_games WHERE id=$id"; x.Parameters.AddWithValue("$id", id); return x.ExecuteNonQuery()==1; }
}
