using UnityEngine;
using System.IO;
using System.Reflection;

namespace TNet
{
	/// <summary>
	/// Destinations for messages such as RFCs, tunneled data, and object Creation parameters.
	/// </summary>

	public enum Target
	{
		/// <summary>
		/// Send to everyone, including self.
		/// </summary>

		All = 0,

		/// <summary>
		/// Send to everyone, but also cache the message in the channel.
		/// This way when someone enters the channel later on, the message
		/// will be re-played for that player. The most recent message will
		/// be remembered for each RFC, binary data tunnel, or object creation.
		/// </summary>

		AllSaved = 1,

		/// <summary>
		/// Send to everyone but self.
		/// </summary>

		Others = 2,

		/// <summary>
		/// Send to everyone but self, including caching for joining players.
		/// </summary>

		OthersSaved = 3,

		/// <summary>
		/// Send to the host only.
		/// </summary>

		Host = 4,

		/// <summary>
		/// Send to another channel.
		/// </summary>

		Broadcast = 5,

		/// <summary>
		/// Send to the channel's admin. Might be the same as host.
		/// </summary>

		Admin = 6,
	}

	/// <summary>
	/// Interface required for IBinarySerializable types.
	/// </summary>

	public interface IBinarySerializable
	{
		/// <summary>
		/// Serialize the type.
		/// </summary>

		void Serialize (BinaryWriter writer);

		/// <summary>
		/// Deserialize the type.
		/// </summary>

		void Deserialize (BinaryReader reader);
	}

	/// <summary>
	/// Interface required for IDataNodeSerializable types.
	/// </summary>

	public interface IDataNodeSerializable
	{
		/// <summary>
		/// Serialize the type.
		/// </summary>

		void Serialize (DataNode node);

		/// <summary>
		/// Deserialize the type.
		/// </summary>

		void Deserialize (DataNode node);
	}

	/// <summary>
	/// The information about a function invoked via reflection.
	/// Since reflection invocation is expensive, caching the result is a good idea.
	/// </summary>

	public struct CachedFunc
	{
		/// <summary>
		/// A byte holds 0 to 255, so there can be at most 256 distinct ids.
		/// </summary>
		public byte id;
		/// <summary>
		/// This struct copies by value, but obj and the arrays are references that copies share.
		/// </summary>
		public object obj;
		/// <summary>
		/// Invoking through MethodInfo still uses reflection; only the lookup is saved.
		/// </summary>
		public MethodInfo func;
		/// <summary>
		/// GetParameters returns a new array on each call, so storing it here avoids repeating that
		/// allocation.
		/// </summary>
		public ParameterInfo[] parameters;
	}
}
