/*
 * Keeps the app's local data and sounds. Files picks a data folder, loads XML objects with a
 * fallback to defaults, and saves XML or text by writing a side file that then replaces the
 * target. Preferences holds user settings as public properties with defaults. Sounds plays WAV
 * files scaled by a volume, one at a time.
 */
using System.Xml.Serialization;

namespace Xadrez;

static class Files {
    /// <summary>
    /// With portable.flag beside the executable, data goes to a Dados folder there; otherwise to
    /// XadrezAcessivel under roaming application data. The choice is made once, when the class
    /// initializes.
    /// </summary>
    public static readonly string Data = File.Exists(Path.Combine(AppContext.BaseDirectory, "portable.flag")) ? Path.Combine(AppContext.BaseDirectory, "Dados") : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "XadrezAcessivel");

    public static T Load<T>(string name) where T: new() {
        try {
            using var stream = File.OpenRead(Path.Combine(Data, name));
            return (T)new XmlSerializer(typeof(T)).Deserialize(stream)!;
        } catch {
            // Any exception, including a missing file or malformed XML, yields a fresh default
            // instance.
            return new();
        }
    }

    public static void Save<T>(string name, T value) {
        Directory.CreateDirectory(Data);
        string final = Path.Combine(Data, name), temp = final + ".tmp";
        // If serialization fails, only the side file is left partial and the existing target stays
        // as it was.
        using (var stream = File.Create(temp))
            new XmlSerializer(typeof(T)).Serialize(stream, value);
        // The using block has closed the side file before this move, which overwrites any existing
        // target.
        File.Move(temp, final, true);
    }

    public static void Write(string path, string text) {
        string temp = path + ".tmp";
        File.WriteAllText(temp, text);
        File.Move(temp, path, true);
    }
}

public sealed class Preferences {
    public bool ShowPieceNames { get; set; } = false;
    public int Level { get; set; }
    public int ColorChoice { get; set; } = 0;
    public bool Sounds { get; set; } = true;
    public int SoundVolume { get; set; } = 70;
    public bool HumanWhite { get; set; } = true;
    public string PlayerName { get; set; } = "";
    /// <summary>
    /// -1, or any negative value, means the level is asked at each new game.
    /// </summary>
    public int DefaultLevel { get; set; } = -1;
    public bool ShowIntroduction { get; set; } = true;
    public bool ExplainSelections { get; set; } = true;
    public bool DetailedHints { get; set; } = true;
    public bool AutomaticUpdates { get; set; } = true;
    public int UpdateDays { get; set; } = 1;
    /// <summary>
    /// MinValue is earlier than any real check time.
    /// </summary>
    public DateTime LastUpdateCheckUtc { get; set; } = DateTime.MinValue;
}

sealed class Sounds {
    public bool Enabled = true;
    public int Volume = 70;
    /// <summary>
    /// Held for the whole playback, so concurrent Play calls sound one after another.
    /// </summary>
    readonly SemaphoreSlim serial = new(1, 1);

    public async Task Play(string name) {
        if (!Enabled || Volume <= 0) return;
        // Clamping caps scaling at unity: a Volume of 150 plays at 100 percent.
        var volume = Math.Clamp(Volume, 0, 100);
        var path = Path.Combine(AppContext.BaseDirectory, "docs", "sons", name + ".wav");
        if (!File.Exists(path)) return;
        await serial.WaitAsync();
        try {
            await Task.Run(() => {
                try {
                    // Percorre os blocos do arquivo WAV até encontrar o bloco data.
                    var bytes = File.ReadAllBytes(path);
                    // Chunks begin after the 12-byte RIFF header, each with a 4-byte id followed
                    // by a 4-byte size.
                    int i = 12;
                    while (i + 8 <= bytes.Length) {
                        int size = BitConverter.ToInt32(bytes, i + 4);
                        // The long sum avoids int overflow; a negative or overrunning size ends
                        // the task without sound.
                        if (size < 0 || i + 8L + size > bytes.Length) return;
                        if (System.Text.Encoding.ASCII.GetString(bytes, i, 4) == "data") {
                            // Ajusta as amostras de 16 bits conforme o volume.
                            for (int j = i + 8; j + 1 < i + 8 + size; j += 2) {
                                short sample = BitConverter.ToInt16(bytes, j);
                                // At volume 70, sample 1000 becomes 700, and -32768 becomes -22937
                                // because integer division truncates toward zero.
                                var adjusted = (short)(sample * volume / 100);
                                bytes[j] = (byte)adjusted;
                                bytes[j + 1] = (byte)(adjusted >> 8);
                            }
                            break;
                        }
                        // Odd sizes carry a pad byte: size 37 advances 8+37+1 = 46 bytes.
                        i += 8 + size + size % 2;
                    }
                    // If no data chunk is found, the unchanged bytes are played.
                    using var memory = new MemoryStream(bytes);
                    using var player = new System.Media.SoundPlayer(memory);
                    player.PlaySync();
                } catch (IOException) {
                    // Som é reforço; o texto continua disponível se o arquivo estiver indisponível.
                } catch (InvalidOperationException) {
                } catch (System.Runtime.InteropServices.ExternalException) {
                }
            });
        } finally { serial.Release(); }
    }
}
