using Newtonsoft.Json;
using Brimerix.UiCommon;
using System;

namespace WinHF
{
	/// <summary>
	/// Mutable state of one call. CallId never changes; identity fields are set once, and Status,
	/// audio, mute and conference flags are changed from outside as the call progresses.
	/// </summary>
	public sealed class PhoneCallInfo
	{
		public string CallId { get; }
		public PhoneCallDirection Direction { get; private set; }
		public string DisplayName { get; private set; }
		public bool IsHoldSupported { get; private set; }
		public string PhoneNumber { get; private set; }
		public DateTimeOffset StartTime { get; private set; }
		public PhoneCallStatus Status { get; set; }
		public string PhotoPath { get; private set; }
		public PhoneCallAudioDevice AudioDevice { get; set; }
		public bool IsMuted { get; set; }
		public bool InConference { get; set; }
		public string ConferenceCallDisplayName { get; set; } = "";

		/// <summary>
		/// Only use this constructor for outgoing calls
		/// </summary>
		public PhoneCallInfo(string callId, PhoneCallStatus status, PhoneCallAudioDevice audioDevice, bool isMuted)
		{
			CallId = callId;
			Status = status;
			AudioDevice = audioDevice;
			IsMuted = isMuted;
			// Start with an empty name so UpdateNameIfNecessary treats it as unset and fills it in
			// later.
			DisplayName = "";
		}

		/// <summary>
		/// Constructor for deserialization
		/// </summary>
		[JsonConstructor]
		public PhoneCallInfo(string callId, PhoneCallDirection direction, string displayName, bool isHoldSupported, string phoneNumber, DateTimeOffset startTime, PhoneCallStatus status, string photoPath, PhoneCallAudioDevice audioDevice, bool isMuted)
		{
			Logger.LogFunction();

			CallId = callId;
			Direction = direction;
			DisplayName = displayName;
			IsHoldSupported = isHoldSupported;
			PhoneNumber = phoneNumber;
			StartTime = startTime;
			Status = status;
			PhotoPath = photoPath;
			AudioDevice = audioDevice;
			IsMuted = isMuted;
		}

		/// <summary>
		/// Fill in all the information that we know about a call
		/// after it is created in the OnPhoneCallOriginated or OnPhoneCallRinging events
		///
		/// We don't have this information available in the constructor because of how
		/// HandsfreeWindow is designed and these two events can occur in any order
		/// </summary>
		public void UpdateCallInfo(PhoneCallDirection direction, string displayName, bool isHoldSupported, string phoneNumber, DateTimeOffset startTime)
		{
			// PhoneNumber must be set before the name update, because that update compares against
			// it and falls back to it.
			this.Direction = direction;

			this.PhoneNumber = phoneNumber;

			// Not from contacts, so an existing real name is kept and only an empty name or one
			// equal to the number is replaced.
			this.UpdateNameIfNecessary(displayName, false);

			this.IsHoldSupported = isHoldSupported;
			this.StartTime = startTime;
		}

		public void SetCallerInfo(string displayName, string photoPath)
		{
			// From contacts, so any non-empty name that differs from the number replaces the
			// current one.
			this.UpdateNameIfNecessary(displayName, true);
			this.PhotoPath = photoPath;
		}

		/// <summary>
		/// Names only improve: an empty incoming name never clears a known one. For example, number
		/// "555" with name "555" becomes "Bob" when "Bob" arrives, but an arriving "" leaves "Bob"
		/// in place.
		/// </summary>
		private void UpdateNameIfNecessary(string displayName, bool fromContacts)
		{
			bool update = false;

			// Cisco jabber passes an empty display name when
			// the call is from an unknown number. We use the phone
			// number as the call's name.
			if (string.IsNullOrEmpty(displayName))
			{
				// If PhoneNumber is still null here, DisplayName stays null until a later call of
				// this method.
				if (string.IsNullOrEmpty(this.DisplayName))
				{
					Logger.Log("Display name " + Logger.PII(this.DisplayName) + " replaced with " + Logger.PII(this.PhoneNumber));
					this.DisplayName = PhoneNumber;
				}
				return;
			}

			if (string.IsNullOrEmpty(DisplayName))
			{
				update = true;
			}
			else if (this.DisplayName.Equals(PhoneNumber))
			{
				// Some cisco jabber versions will pass the phone number as both the phone number
				// field and the name field when the destination is a phone number, as opposed to
				// a linked name in Jabber contacts. In that case, we should try to update the display
				// name if we ever get a different name, from here or from the contact processing thread
				update = true;
			}
			else if (fromContacts && !displayName.Equals(PhoneNumber))
			{
				// For a call to a linked contact, we want to replace the phone number display
				// name with the destination contact's name. The idea will be to get several calls
				// with the correct information.
				update = true;
			}

			if (update)
			{
				Logger.Log("Display name " + Logger.PII(this.DisplayName) + " replaced with " + Logger.PII(displayName));
				this.DisplayName = displayName;
			}
		}
	}
}
