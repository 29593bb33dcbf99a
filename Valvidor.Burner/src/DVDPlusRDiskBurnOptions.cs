/*
 * Holds DVD+R burn settings on top of the base speed: a multisession flag, how the layer break is
 * chosen, and a break position. Copy builds a new instance from the current values through the
 * constructor.
 */
namespace Valvidor.Burner
{
	public class DVDPlusRDiskBurnOptions : DiskBurnOptions
	{
		public enum LayerBreakType
		{
			Automatic,
			XBox360Compatible,
			Manual,
		};

		private bool m_multi_session;
		private LayerBreakType m_layer_break_type;
		private uint m_layer_break;

		public DVDPlusRDiskBurnOptions(SpeedInfo speed, bool multi, LayerBreakType breaktype, uint layer_break)
			:base(speed)
		{
			m_layer_break_type = breaktype;
			m_layer_break = layer_break;
			m_multi_session = multi;
		}

		public bool IsMultiSession
		{
			get
			{
				return m_multi_session;
			}
			set
			{
				m_multi_session = value;
			}
		}

		public LayerBreakType LayerBreakMethod
		{
			get
			{
				return m_layer_break_type;
			}
			set
			{
				m_layer_break_type = value;
			}
		}

		public uint LayerBreak
		{
			get
			{
				return m_layer_break;
			}
			set
			{
				m_layer_break = value;
			}
		}

		/// <summary>
		/// A field added to this class must also be passed through the constructor here, or Copy
		/// will drop it.
		/// </summary>
		public override DiskBurnOptions Copy()
		{
			return new DVDPlusRDiskBurnOptions(this.Speed, this.IsMultiSession,
												this.LayerBreakMethod, this.LayerBreak);
		}
	}
}
