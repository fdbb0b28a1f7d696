/*
 * Keeps the user's name and key as plain static strings. Each of the four account properties
 * creates its one instance on first access.
 */
namespace Data {
	public static class AccountData {
		private static Cylero _cylero;
		private static Facebook _facebook;
		private static Twitter _twitter;
		private static GameCenter _gameCenter;

		public static Cylero cylero {
			get {
				if (_cylero == null) {
					_cylero = new Cylero();
				}
				return _cylero;
			}
		}
	
		public static Facebook facebook {
			get {
				if (_facebook == null) {
					_facebook = new Facebook();
				}
				return _facebook;
			}
		}
	
		public static Twitter twitter {
			get {
				if (_twitter == null) {
					_twitter = new Twitter();
				}
				return _twitter;
			}
		}
	
		public static GameCenter gameCenter {
			get {
				if (_gameCenter == null) {
					_gameCenter = new GameCenter();
				}
				return _gameCenter;
			}
		}

        /// <summary>
        /// Plain fields with no lazy setup; they stay null until assigned.
        /// </summary>
        public static string username;
        public static string userkey;
	}//class
}//namespace
