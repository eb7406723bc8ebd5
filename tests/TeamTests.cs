using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

public class TeamTests
{
    static void Dump(Transform t, string indent, StringBuilder sb)
    {
        sb.Append(indent).Append(t.name).Append(t.gameObject.activeSelf ? "" : " [off]");
        foreach (Component c in t.GetComponents<Component>()) { sb.Append(" ").Append(c.GetType().Name); }
        sb.Append("\n");
        foreach (Transform child in t) { Dump(child, indent + "  ", sb); }
    }

    [Fact]
    public void ScratchDump()
    {
        using (Play play = new Play())
        {
            play.SignIn();
            StringBuilder sb = new StringBuilder();
            foreach (EditTeamController c in Resources.FindObjectsOfTypeAll<EditTeamController>()) { Dump(c.transform, "", sb); }
            File.WriteAllText("/tmp/j8/dump.txt", sb.ToString());
        }
    }
}
