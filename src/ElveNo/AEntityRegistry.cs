/*
 * Keeps registered entities in sets keyed by their exact runtime type and fills caller-supplied
 * lists with filtered matches. Register ignores null entities and ones with a null or empty
 * TypeID. GetEntitiesByType checks every key assignable to T, so asking for a base type also
 * returns subclass instances.
 */
using System.Collections.Generic;
using System;

namespace ElveNo
{
	public class AEntityRegistry
	{
		public Dictionary<System.Type, HashSet<AEntity>> Registry = new Dictionary<System.Type, HashSet<AEntity>>();


		public void Register(AEntity entity)
		{
			if (entity == null)
				return;
			if (String.IsNullOrEmpty(entity.TypeID))
				return;

			if (!Registry.TryGetValue(entity.GetType(), out var entities))
			{
				entities = new HashSet<AEntity>();
				Registry.Add(entity.GetType(), entities);
			}

			entities.Add(entity);

		}

		public void Unregister(AEntity entity)
		{
			if (Registry.TryGetValue(entity.GetType(), out var entities))
				entities.Remove(entity);
		}
		/// <summary>
		/// Clears results, then keeps entities that are not removed, belong to forPlayerNum when it
		/// is zero or more, are not eliminated unless includeGraveyard is set, have a TypeID equal
		/// to id when one is given, and pass filterFunc.
		/// </summary>
		public void GetEntitiesByType<T>(System.Collections.Generic.List<T> results, string id = null, bool includeGraveyard = false, int forPlayerNum = -1, Func<T,bool> filterFunc = null) where T : AEntity
		{
			if (results == null)
			{
				ALogger.LogException("AEntityRegistry::GetEntitiesByType call with an null results list!");
				return;
			}
			results.Clear();
			foreach (var kvp in Registry)
			{
				if (typeof(T).IsAssignableFrom(kvp.Key))
				{
					foreach (var entity in kvp.Value)
					{
						if (!entity.IsRemoved && (forPlayerNum < 0 || entity.PlayerNum == forPlayerNum) && (entity.IsEliminated(false) == false || includeGraveyard == true) && (id == null || entity.TypeID == id))
						{
							if (entity is T entityAsT && ( filterFunc == null || filterFunc(entityAsT)))
								results.Add(entityAsT);
						}
					}
				}
			}
		}

	}
}
