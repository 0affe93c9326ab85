using System.Collections.Generic;

namespace Hosting
{
	/// <summary>
	/// A game region. Each instance is kept in a list of known regions, so FromString hands back
	/// the same object and == and dictionary keys work.
	/// </summary>
	public class Region
	{
		private static readonly List<Region> s_lKnown = new List<Region>();

		public string Name { get; private set; }
		public string ShortName { get; private set; }

		public Region(string name, string shortName)
		{
			Name = name;
			ShortName = shortName;
			s_lKnown.Add(this);
		}

		/// <summary>
		/// The stable id that the registry stores and the region popup hands back.
		/// </summary>
		public override string ToString()
		{
			return ShortName;
		}

		public static Region FromString(string sRegion)
		{
			return s_lKnown.Find(r => r.ToString() == sRegion);
		}
	}
}
