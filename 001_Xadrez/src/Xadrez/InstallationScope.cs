// SKELETON (to be replaced)
namespace Xadrez;

static class InstallationScope {
    public static string Detect(string baseDirectory, string[] programFilesFolders) => throw new NotImplementedException();
}
