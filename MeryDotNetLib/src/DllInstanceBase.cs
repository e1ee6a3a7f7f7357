using System;

namespace Mery.DotNetLib
{
	/// <summary>
	/// The base class of every plug-in: the bridge creates the public class that derives from it
	/// and binds its handlers (OnCommand, QueryStatus, OnChar, GetName ...) by name, so a plug-in
	/// declares only the handlers it needs.
	/// </summary>
	public abstract class DllInstanceBase
	{
	}
}
