/*
 * Holds the account details for reading and sending mail: provider, address, password, IMAP flag
 * and two server/port pairs. Each property raises PropertyChanged only when the new value differs
 * from the stored one, with the property name supplied by CallerMemberName.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Matrix.Shared.Enums;

namespace Matrix.Shared.ViewModels
{
	/// <summary>
	/// Bindable mail account settings; fields are read back as they were set, with no validation or
	/// parsing.
	/// </summary>
	public class EMailSettings : INotifyPropertyChanged
	{
		/// <summary>
		/// The protocols an account can be read with.
		/// </summary>
		public enum ProtocolTypeFlag
		{
			Imap,
			Pop3
		}

		/// <summary>
		/// Server and Port sit beside SMTPServer and SMTPPort; the two ports differ in type,
		/// SMTPPort a string and Port an int.
		/// </summary>
		private MailProviderEnum _eMailProvider;
		private string _userEmail;
		private string _userPassword;
		private string _SMTPServer;
		private string _SMTPPort;
		private string _Server;
		private int _Port;

		public MailProviderEnum EmailProvider
		{
			get
			{
				return _eMailProvider;
			}
			set
			{
				// Equality check on the enum value, so re-selecting the same provider raises
				// nothing.
				if (_eMailProvider != value)
				{
					_eMailProvider = value;
					OnPropertyChanged();
				}
			}
		}
		public string UserEmail
		{
			get
			{
				return _userEmail;
			}
			set
			{
				if (_userEmail != value)
				{
					_userEmail = value;
					OnPropertyChanged();
				}
			}
		}
		public string UserPassword
		{
			get
			{
				return _userPassword;
			}
			set
			{
				if (_userPassword != value)
				{
					_userPassword = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// The IMAP flag starts true, so a new settings object reports IMAP until it is turned off.
		/// </summary>
		private bool _IMAP = true;

		public bool IMAP
		{
			get
			{
				return _IMAP;
			}
			set
			{
				if (_IMAP != value)
				{
					_IMAP = value;
					OnPropertyChanged();
				}
			}
		}
		public string SMTPServer
		{
			get
			{
				return _SMTPServer;
			}
			set
			{
				if (_SMTPServer != value)
				{
					_SMTPServer = value;
					OnPropertyChanged();
				}
			}
		}
		/// <summary>
		/// Kept as text exactly as entered; nothing here converts it to a number or checks its
		/// range.
		/// </summary>
		public string SMTPPort
		{
			get
			{
				return _SMTPPort;
			}
			set
			{
				if (_SMTPPort != value)
				{
					_SMTPPort = value;
					OnPropertyChanged();
				}
			}
		}
		public string Server
		{
			get
			{
				return _Server;
			}
			set
			{
				if (_Server != value)
				{
					_Server = value;
					OnPropertyChanged();
				}
			}
		}
		/// <summary>
		/// Defaults to 0 until a value is assigned.
		/// </summary>
		public int Port
		{
			get
			{
				return _Port;
			}
			set
			{
				if (_Port != value)
				{
					_Port = value;
					OnPropertyChanged();
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Raises PropertyChanged with the caller's property name when any subscriber is attached.
		/// </summary>
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

	}
}
