/*
 * Holds the local-side settings for binding a socket: an interface address, a single port and a
 * port range, each readable and writable through a property. Assign copies all four values from
 * another binding and does nothing when given null.
 */
namespace SBSocket {
	public class TElSocketBinding {
		protected int FPort;
		protected int FPortRangeFrom;
		protected int FPortRangeTo;
		protected string FLocalIntfAddress;

		public void Assign(TElSocketBinding Source) {
			if (Source != null) {
				FLocalIntfAddress = Source.FLocalIntfAddress;
				FPort = Source.FPort;
				FPortRangeFrom = Source.FPortRangeFrom;
				FPortRangeTo = Source.FPortRangeTo;
			}
		}

		public string LocalIntfAddress {
			get { return FLocalIntfAddress; }
			set { FLocalIntfAddress = value; }
		}

		public int Port {
			get { return FPort; }
			set { FPort = value; }
		}

		public int PortRangeFrom {
			get { return FPortRangeFrom; }
			set { FPortRangeFrom = value; }
		}

		public int PortRangeTo {
			get { return FPortRangeTo; }
			set { FPortRangeTo = value; }
		}
	}
}
