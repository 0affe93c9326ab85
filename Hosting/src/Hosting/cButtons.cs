/*
 * Holds a three-state button image set. Paths for the Default, On and Over states are stored,
 * loaded into bitmaps through cMain.LoadBitmap and read back per state, next to a screen position
 * chosen from two sources.
 */
using System;
using System.Drawing;

namespace Hosting
{
	class cButtons
	{
		/// <summary>
		/// MAX is not a state; its value 3 sizes both per-state arrays.
		/// </summary>
		public enum etEvent
		{
			Default = 0,
			On,
			Over,
			MAX
		}
		private Bitmap[] m_btBitmaps;
		private string[] m_sPathImages;
		public string[] PathImages
		{
			get { return m_sPathImages; }
		}

		Point m_ptLocationGUI;
		public Point LocationGUI
		{
			set { m_ptLocationGUI = value; }
		}
		Point m_ptLocationExternalXml;
		public Point LocationExternalXml
		{
			set { m_ptLocationExternalXml = value; }
		}
		/// <summary>
		/// Point.IsEmpty is true when X and Y are both 0, so an external position at (0,0) falls
		/// back to the GUI position.
		/// </summary>
		public Point SuitableLocation
		{
			get 
			{ 
				if (m_ptLocationExternalXml.IsEmpty)
				{
					return m_ptLocationGUI;
				}
				return m_ptLocationExternalXml;
			}
		}

		public cButtons(string sDefault, string sOn, string sOver)
		{
			m_ptLocationGUI = Point.Empty;
			m_ptLocationExternalXml = Point.Empty;
			m_btBitmaps = new Bitmap[(int)etEvent.MAX];
			m_sPathImages = new string[(int)etEvent.MAX];
			Set(sDefault, sOn, sOver);
		}

		#region Operators
		public Bitmap GetBitmap(etEvent ev)
		{
			return m_btBitmaps[(int)ev];
		}
		#endregion

		#region Method
		/// <summary>
		/// Paths are stored before loading, so LoadBitmaps can reload them later; any load
		/// exception is only logged, so the constructor does not throw.
		/// </summary>
		private void Set(string sDefault, string sOn, string sOver)
		{
			try
			{
				m_sPathImages[(int)etEvent.Default] = sDefault;
				m_sPathImages[(int)etEvent.On] = sOn;
				m_sPathImages[(int)etEvent.Over] = sOver;
				LoadBitmaps();
			}
			catch (Exception e)
			{
				cLog.Warning(e.ToString());
			}
		}
		public void LoadBitmaps()
		{
			m_btBitmaps[(int)etEvent.Default] = cMain.LoadBitmap(m_sPathImages[(int)etEvent.Default]);
			m_btBitmaps[(int)etEvent.On] = cMain.LoadBitmap(m_sPathImages[(int)etEvent.On]);
			m_btBitmaps[(int)etEvent.Over] = cMain.LoadBitmap(m_sPathImages[(int)etEvent.Over]);
		}
		#endregion
	}
}
