/*
 * Two hooks an implementer supplies to be reset and cleaned up by a pool.
 */
using UnityEngine;

public interface IEntity
{
	void	PoolReset();
	void	PoolCleanUp();
}
