/*
 * Carries an identify event: ids for the event, session and user, a wallet address, build and
 * device details, and user properties.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class IdentifyEvent
{
	public string uuid;
	/// <summary>
	/// Lowercase event and ref are C# keywords, so these two fields use capitalized names.
	/// </summary>
	public string Event;
	public string Ref;
	public string session_id;
	public int offset;
	public string user_id;
	public string ronin_address;
	public string build_version;
	public string device_name;
	public string platform_name;
	public string platform_version;
	public UserProperties user_properties;
}
