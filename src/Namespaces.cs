// Imported by the first commit (using Extensions; using ImgConst;) though nothing in them is used.
namespace Extensions { internal static class ExtensionsNamespace { } }
namespace ImgConst { internal static class ImgConstNamespace { } }
