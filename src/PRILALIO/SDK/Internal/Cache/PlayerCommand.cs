/*
 * Applies player-related changes to the shared cached data by passing a mutation lambda to the
 * injected update handle, and returns that handle's result typed as the player view. Each method
 * touches only its own fields. Login and logout both replace the unviewed document list with a new
 * empty one.
 */
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.Legal.Models;
using PRILALIO.SDK.Internal.Cache.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRILALIO.SDK.Internal.Cache
{
    internal class PlayerCommand : IPlayerCommand
    {
        private readonly IUpdateHandle<CachedData> _updateHandle;

        public PlayerCommand(IUpdateHandle<CachedData> updateHandle)
        {
            _updateHandle = updateHandle;
        }

        public Task<UpdateResult<IPlayerData>> SetUnviewedDocuments(List<Document> docs)
        {
            return _updateHandle.Update<IPlayerData>(state => { state.UnviewedDocuments = docs; });
        }

        public Task<UpdateResult<IPlayerData>> RemoveDocument(string title, string type)
        {
            return _updateHandle.Update<IPlayerData>(state =>
            {
                // The count check only skips needless work. Every document whose title and type
                // both match is removed, so duplicate entries go in one call, and a document with
                // no match leaves the list unchanged.
                if (state.UnviewedDocuments.Count > 0)
                {
                    state.UnviewedDocuments.RemoveAll(r => r.Title == title && r.Type == type);
                }
            });
        }

        public Task<UpdateResult<IPlayerData>> SetLoggedIn(string userId)
        {
            return _updateHandle.Update<IPlayerData>(state =>
            {
                state.UserId = userId;
                state.LoggedIn = true;
                //Clear docs not viewed for previous user
                state.UnviewedDocuments = new List<Document>();
            });
        }

        public Task<UpdateResult<IPlayerData>> SetCacheUUId(string cacheUuid)
        {
            return _updateHandle.Update<IPlayerData>(state => { state.CacheUUId = cacheUuid; });
        }

        public Task<UpdateResult<IPlayerData>> SetLoggedOut(bool hardClear = false)
        {
            return _updateHandle.Update<IPlayerData>(state =>
            {
                state.LoggedIn = false;
                //Clear any unviewed docs
                state.UnviewedDocuments = new List<Document>();
                // A plain logout keeps UserId and the auto-login prompt state. With hardClear it
                // also forgets the user and resets the prompt to PromptNotShown.
                if (hardClear)
                {
                    state.UserId = null;
                    state.ThirdPartyAutoLoginPromptState = AutoLoginPromptState.PromptNotShown;
                }
            });
        }

        public Task<UpdateResult<IPlayerData>> SetPseudonymizedUserId(string pseudonymizedUserId, string idType)
        {
            return _updateHandle.Update<IPlayerData>(state =>
            {
                // The member starts non-null, but null can still be assigned to it, so it is
                // recreated here before both fields are written.
                if(state.PseudonymizedUserData == null)
                {
                    state.PseudonymizedUserData = new PseudonymizedUserData();
                }
                state.PseudonymizedUserData.PseudonymizedUserId = pseudonymizedUserId;
                state.PseudonymizedUserData.IdType = idType;
            });
        }

        public Task<UpdateResult<IPlayerData>> SetThirdPartyAutoLoginPromptState(AutoLoginPromptState promptState)
        {
            return _updateHandle.Update<IPlayerData>(state => { state.ThirdPartyAutoLoginPromptState = promptState; });
        }
    }
}
