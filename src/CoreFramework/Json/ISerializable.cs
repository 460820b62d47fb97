/*
 * A type's own conversion to and from JsonWrapper's parsed values.
 */
namespace CoreFramework.Json
{
	public interface ISerializable
	{
		object Serialize();
		void Deserialize(object data);
	}
}
