/*
 * Keeps a list of content packages and answers whether each is owned and enabled. Ownership is
 * fetched lazily from ASteamManager on the first query, and packages with an enable toggle are
 * wired to AOptionsManager so option changes flow into SetContentEnabled. A single instance
 * persists across scene loads.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace ElveNo
{
	[Serializable]
	public class AContentPackage
	{
		public string ContentID;
		
		public uint AppID;
		public bool IsDLC;	
		public bool ShowEnableToggle;
		
		[HideInInspector]
		public bool Available;
		[HideInInspector]
		public bool Enabled;
	};


	public class AContentManager : MonoBehaviour
	{
		public List<AContentPackage> Packages = new List<AContentPackage>();
		
		protected bool HasFetchedPackageOwnershipInfo = false;
		protected bool HasInitialized = false;
	    
	    public static AContentManager Instance = null;
	    public static bool AutoOwnAllContentIDs;
	    
	    public void Awake()
	    {
	        // A later copy destroys itself, so Instance stays the first one and Initialize runs
	        // only once.
	        if (Instance != null)
	        {
	            Destroy(this);
	            return;
	        }	
	        
	        Instance = this;
	        Initialize();
	    }	
		
		public void Initialize()
	    {
	        if (HasInitialized)
	            return;
			
			HasInitialized = true;
			
		    DontDestroyOnLoad(this);
	    }
		
		public bool IsAvailable(string contentID)
		{
			if(!HasFetchedPackageOwnershipInfo)
				FetchContentStatus();
	        
	        AContentPackage TargetPackage = FindContentPackage(contentID);
	        // AutoOwnAllContentIDs overrides ownership only for listed packages; an unknown ID
	        // still returns false.
	        return TargetPackage != null && (TargetPackage.Available || AutoOwnAllContentIDs);
		}
		
		public bool IsAvailableAndEnabled(string contentID)
		{
			if(!HasFetchedPackageOwnershipInfo)
				FetchContentStatus();
	 
	        AContentPackage TargetPackage = FindContentPackage(contentID);
	        if(TargetPackage != null)
			{
				// Ownership is checked first: an enabled but unowned package still returns false
				// unless AutoOwnAllContentIDs is set.
				if(!TargetPackage.Available && !AutoOwnAllContentIDs)
					return false;
	            
				return TargetPackage.Enabled;
			}
			
			return false;
		}

		public bool GetStatus(string contentID, out bool available, out bool showEnableToggle, out bool isEnabled)
		{
	        available = false;
	        showEnableToggle = false;
	        isEnabled = false;

	        AContentPackage TargetPackage = FindContentPackage(contentID);
			// The lookup comes before the fetch, so an unknown ID returns false with all outputs
			// false and no Steam query.
			if(TargetPackage != null)
			{
				if(!HasFetchedPackageOwnershipInfo)
					FetchContentStatus();

	            available = TargetPackage.Available || AutoOwnAllContentIDs;
	            showEnableToggle = TargetPackage.ShowEnableToggle;
	            isEnabled = TargetPackage.Enabled;
				return true;
			}

	        return false;
		}
		
		protected AContentPackage FindContentPackage(string contentID)
		{
			// Matching ignores case and the first match wins, so a later package with an ID
			// differing only in case is never returned.
			foreach(AContentPackage package in Packages)
			{
	            if (package.ContentID.Equals(contentID, StringComparison.OrdinalIgnoreCase))
					return package;
			}
	        
	        return null;
	    }
		
		public void SetContentEnabled(string contentID, bool newValue)
		{
	        AContentPackage TargetPackage = FindContentPackage(contentID);
			if(TargetPackage != null)
				TargetPackage.Enabled = newValue;
		}
		
		protected void FetchContentStatus()
		{
			// While ASteamManager is inactive the flag stays false, so every later query tries the
			// fetch again.
			if (!HasFetchedPackageOwnershipInfo && ASteamManager.IsActive())
			{
				foreach(AContentPackage package in Packages)
				{
					// An AppID of zero is skipped, leaving Available at its current value.
					if(package.AppID > 0)
					{
						package.Available = ASteamManager.Instance.IsAppIDInstalled(package.AppID, package.IsDLC);
						if(package.ShowEnableToggle)
						{
							AOptionsManager.AddNamedBoolChangedListener(package.ContentID, SetContentEnabled);
						}
					}
				}
				
				HasFetchedPackageOwnershipInfo = true;	
			}
		}
	}
}
