/*
 * Keeps chess games in a SQLite file so they can be saved, listed, loaded, taken out or deleted.
 * Each public method opens its own connection through Open and disposes it before returning. Save
 * stores a few summary columns beside the exported game state. List reads only the summary columns
 * into SavedGameEntry values. Load and Take rebuild a Game from the stored state with Game.Import.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Data.Sqlite;

namespace Xadrez;

public sealed record SavedGameEntry(long Id, DateTimeOffset SavedAt, string Description, string PlayerName, Level Level, bool HumanWhite, int Moves, string Status)
{
    /// <summary>
    /// Shows local time, then the description, or "Sem descrição" when it is empty, then the
    /// colour: HumanWhite true gives "Brancas".
    /// </summary>
    public override string ToString() => $"{SavedAt.ToLocalTime():dd/MM/yyyy HH:mm:ss} — {(Description.Length==0 ? "Sem descrição" : Description)} — {PlayerName} — {Level} — {(HumanWhite ? "Brancas" : "Pretas")} — {Moves} lances — {Status}";
}
public sealed class SavedGameStore(string path)
{
    /// <summary>
    /// Resolved once at construction, so a relative path is fixed against the working directory at
    /// that moment.
    /// </summary>
    public string DatabasePath { get; } = Path.GetFullPath(path);
    /// <summary>
    /// The caller owns and must dispose the returned connection; on any failure it is disposed
    /// before rethrowing. A database at user_version 0 gets the table and version 1 in one
    /// transaction, and one above 1 is refused. Pooling is off, so disposing the connection also
    /// closes the file.
    /// </summary>
    private SqliteConnection Open()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(DatabasePath)!); var builder=new SqliteConnectionStringBuilder{DataSource=DatabasePath,Pooling=false,DefaultTimeout=5}; var connection=new SqliteConnection(builder.ToString()); try{connection.Open(); using var query=connection.CreateCommand(); query.CommandText="PRAGMA user_version"; var version=Convert.ToInt64(query.ExecuteScalar(), CultureInfo.InvariantCulture); if(version>1) throw new InvalidDataException("Este banco de partidas foi criado por uma versão mais recente do jogo."); if(version==0) { using var transaction=connection.BeginTransaction(); using var command=connection.CreateCommand(); command.Transaction=transaction; command.CommandText="CREATE TABLE IF NOT EXISTS saved_games (\n    id INTEGER PRIMARY KEY AUTOINCREMENT,\n    saved_at_utc TEXT NOT NULL,\n    description TEXT NOT NULL,\n    player_name TEXT NOT NULL,\n    level INTEGER NOT NULL,\n    human_white INTEGER NOT NULL,\n    move_count INTEGER NOT NULL,\n    status TEXT NOT NULL,\n    state_json TEXT NOT NULL\n);\nPRAGMA user_version=1;"; command.ExecuteNonQuery(); transaction.Commit(); } return connection; } catch { connection.Dispose(); throw; }
    }
    /// <summary>
    /// A null description becomes empty, and the limit of 1000 applies after trimming. Game.Import
    /// runs on the exported state before the database is opened, so anything it throws stops the
    /// save with nothing written. The id comes from last_insert_rowid in the same command and is
    /// returned only after commit.
    /// </summary>
    public long Save(Game game, string description)
    {
        var trimmed=(description ?? "").Trim(); if(trimmed.Length>1000) throw new ArgumentException("A descrição pode ter até 1000 caracteres."); var state=game.Export(); Game.Import(state); using var connection=Open(); using var transaction=connection.BeginTransaction(); using var command=connection.CreateCommand(); command.Transaction=transaction; command.CommandText="INSERT INTO saved_games(saved_at_utc,description,player_name,level,human_white,move_count,status,state_json)\nVALUES($at,$description,$player,$level,$white,$moves,$status,$state);\nSELECT last_insert_rowid();"; command.Parameters.AddWithValue("$at", DateTimeOffset.UtcNow.ToString("O",CultureInfo.InvariantCulture)); command.Parameters.AddWithValue("$description", trimmed); command.Parameters.AddWithValue("$player", game.PlayerName); command.Parameters.AddWithValue("$level",(int)game.Level); command.Parameters.AddWithValue("$white", game.HumanWhite?1:0); command.Parameters.AddWithValue("$moves", game.UciMoves.Count); command.Parameters.AddWithValue("$status", game.Status()); command.Parameters.AddWithValue("$state", state); var id=Convert.ToInt64(command.ExecuteScalar(), CultureInfo.InvariantCulture); transaction.Commit(); return id;
    }
    /// <summary>
    /// The "O" UTC timestamps sort as text in time order, so the first sort key gives newest first.
    /// id breaks ties between equal timestamps.
    /// </summary>
    public IReadOnlyList<SavedGameEntry> List()
    {
        using var connection=Open(); using var command=connection.CreateCommand(); command.CommandText="SELECT id,saved_at_utc,description,player_name,level,human_white,move_count,status FROM saved_games ORDER BY saved_at_utc DESC,id DESC"; using var reader=command.ExecuteReader(); var list=new List<SavedGameEntry>(); while(reader.Read()) list.Add(new SavedGameEntry(reader.GetInt64(0), DateTimeOffset.Parse(reader.GetString(1),CultureInfo.InvariantCulture), reader.GetString(2), reader.GetString(3), (Level)reader.GetInt32(4), reader.GetInt32(5)!=0, reader.GetInt32(6), reader.GetString(7))); return list;
    }
    /// <summary>
    /// A missing id, or a non-text value, throws. State longer than 2,000,000 characters is
    /// rejected before Game.Import.
    /// </summary>
    public Game Load(long id)
    {
        using var connection=Open(); using var command=connection.CreateCommand(); command.CommandText="SELECT state_json FROM saved_games WHERE id=$id"; command.Parameters.AddWithValue("$id",id); if(command.ExecuteScalar() is not string state) throw new InvalidDataException("Esta partida não foi encontrada no banco."); if(state.Length>2000000) throw new InvalidDataException("O registro da partida é grande demais."); return Game.Import(state);
    }
    /// <summary>
    /// Read, import and delete share one transaction. If Import throws or the delete removes
    /// anything but one row, the transaction is disposed without commit and the row stays.
    /// </summary>
    public Game Take(long id) { using var connection=Open(); using var transaction=connection.BeginTransaction(); using var command=connection.CreateCommand(); command.Transaction=transaction; command.CommandText="SELECT state_json FROM saved_games WHERE id=$id"; command.Parameters.AddWithValue("$id", id); var state=command.ExecuteScalar() as string; if(state is null) throw new InvalidDataException("Esta partida não foi encontrada no banco."); if(state.Length > 2000000) throw new InvalidDataException("O registro da partida é grande demais."); var game=Game.Import(state); using(var delete=connection.CreateCommand()) { delete.Transaction=transaction; delete.CommandText="DELETE FROM saved_games WHERE id=$id"; delete.Parameters.AddWithValue("$id", id); if(delete.ExecuteNonQuery()!=1) throw new InvalidDataException("Não foi possível retirar a partida do catálogo."); transaction.Commit(); return game; } }
    /// <summary>
    /// Returns false when no row has that id.
    /// </summary>
    public bool Delete(long id) { using var connection=Open(); using var command=connection.CreateCommand(); command.CommandText="DELETE FROM saved_games WHERE id=$id"; command.Parameters.AddWithValue("$id", id); return command.ExecuteNonQuery()==1; }
}
