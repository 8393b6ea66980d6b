namespace Framework.Containers
{
	/// <summary>
	/// What ObjectPoolFactory needs of a pool whatever its element type.
	/// </summary>
	public interface IObjectPool
	{
		int GetEffectiveSize();
		void Alloc(int count);
		bool RemoveElement(object obj);
	}

	/// <summary>
	/// Marks a DynamicPool whatever its element type.
	/// </summary>
	public interface IDynamicPool
	{
	}
}
