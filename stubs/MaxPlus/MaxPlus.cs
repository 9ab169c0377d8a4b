// Stand-in for the host 3D application's scripting API (MaxPlus). The real assembly ships only with the
// host program, which is not available here; these are plain types that let the bridge build and run.
namespace Autodesk.Max.MaxPlus
{
	/// <summary>
	/// A node of the host's scene.
	/// </summary>
	public class INode
	{
		public string Name { get; set; }
	}

	/// <summary>
	/// A texture map of the host's material editor.
	/// </summary>
	public class Texmap
	{
		public string Name { get; set; }
	}
}
