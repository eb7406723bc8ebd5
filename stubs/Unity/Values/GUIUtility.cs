// Stand-in for UnityEngine's GUIUtility (Unity engine): the system clipboard, kept in memory.
namespace UnityEngine
{
    public class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }
}
