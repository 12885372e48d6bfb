/*
 * Records document titles in cached machine state: AddViewedDocument hands the update handle a
 * lambda that appends the title to ViewedDocuments and returns the handle's pending update result.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Internal.Cache.Models;

namespace PRILALIO.SDK.Internal.Cache
{
	internal class MachineCommand : IMachineCommand
	{
		
		private readonly IUpdateHandle<CachedData> _updateHandle;

		public MachineCommand(IUpdateHandle<CachedData> updateHandle)
		{
			_updateHandle = updateHandle;
		}

		public Task<UpdateResult<IMachineData>> AddViewedDocument(string title)
		{
			return _updateHandle.Update<IMachineData>(state => state.ViewedDocuments.Add(title));
		}
	}
}
