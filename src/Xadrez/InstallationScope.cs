namespace Xadrez;

static class InstallationScope {
    /// <summary>
    /// The installer scope for the program in baseDirectory: "portable" when portable.flag is
    /// beside it (the rule of Files.Data), "machine" inside one of the Program Files folders given,
    /// otherwise "user". Empty folder entries are ignored.
    /// </summary>
    public static string Detect(string baseDirectory, string[] programFilesFolders) {
        if (File.Exists(Path.Combine(baseDirectory, "portable.flag"))) return "portable";
        var program = Folder(baseDirectory);
        return programFilesFolders.Any(p => !string.IsNullOrWhiteSpace(p) && program.StartsWith(Folder(p), StringComparison.OrdinalIgnoreCase))
            ? "machine" : "user";
    }

    /// <summary>
    /// Full path ending in exactly one separator, so C:\Program Files Extra\ does not start with
    /// C:\Program Files\.
    /// </summary>
    static string Folder(string path) =>
        Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
}
