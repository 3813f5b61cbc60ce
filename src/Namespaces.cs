// Empty, so that the scripts' "using Extensions;" and "using ImgConst;" compile; nothing in them is used.
namespace Extensions { internal static class ExtensionsNamespace { } }
namespace ImgConst { internal static class ImgConstNamespace { } }
