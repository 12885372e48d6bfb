/*
 * Registers a custom formatter for each of a fixed set of ElveNo types on a Ceras
 * SerializerConfig, and maps a root type to the list of types that belong with it. Callers use
 * UseFormatters and GetRootTypes. On first use, each looks up its matching _Internal method by
 * name through reflection, caches it as a delegate in a static field and invokes it. If the lookup
 * finds nothing, UseFormatters leaves the config untouched and GetRootTypes returns null, and
 * nothing is cached. Only AWorldState and AGameSnapshot are accepted as roots; any other type
 * makes GetRootSet_Internal throw.
 */
namespace Ceras.AotSerialization
{
  using System;
  using Ceras;
  using Ceras.Formatters;
  using System.Numerics;

  /// <summary>
  /// Static holder whose only state is the two delegate caches below, shared by every caller in the
  /// process.
  /// </summary>
  public static class GeneratedFormatters
  {
    /// <summary>
    /// Null until the first successful reflection lookup in UseFormatters; after that every call
    /// goes straight to the cached delegate.
    /// </summary>
    static Action<SerializerConfig> _useDelegate;

    /// <summary>
    /// Each call builds new formatter instances, so two configs passed through here never share a
    /// formatter object. The registration list matches, type for type and in the same order, the
    /// AWorldState root set in GetRootSet_Internal, so a type added to one list has no counterpart
    /// in the other until added there too.
    /// </summary>
    public static void UseFormatters_Internal(SerializerConfig config)
    {
      // AWorldState is the first registration here and also the first element of its own root set.
      config.ConfigType<global::ElveNo.AWorldState>().CustomFormatter = new AWorldStateFormatter();
      config.ConfigType<global::ElveNo.ACombatManagerState>().CustomFormatter = new ACombatManagerStateFormatter();
      config.ConfigType<global::ElveNo.ACombatCapture>().CustomFormatter = new ACombatCaptureFormatter();
      config.ConfigType<global::ElveNo.ACombatCaptureRound>().CustomFormatter = new ACombatCaptureRoundFormatter();
      config.ConfigType<global::ElveNo.ACombatCaptureEvent>().CustomFormatter = new ACombatCaptureEventFormatter();
      config.ConfigType<global::ElveNo.AEntityState>().CustomFormatter = new AEntityStateFormatter();
      config.ConfigType<global::ElveNo.AGameDataState>().CustomFormatter = new AGameDataStateFormatter();
      config.ConfigType<global::ElveNo.ABuffState>().CustomFormatter = new ABuffStateFormatter();
      config.ConfigType<global::ElveNo.BuffEffectEntry>().CustomFormatter = new BuffEffectEntryFormatter();
      config.ConfigType<global::ElveNo.ADeck>().CustomFormatter = new ADeckFormatter();
      config.ConfigType<global::ElveNo.ACard>().CustomFormatter = new ACardFormatter();
      config.ConfigType<global::ElveNo.ATagDict>().CustomFormatter = new ATagDictFormatter();
      config.ConfigType<global::ElveNo.AGameSnapshot>().CustomFormatter = new AGameSnapshotFormatter();
      config.ConfigType<global::ElveNo.AHierarchicalDebugDataNode_Message>().CustomFormatter = new AHierarchicalDebugDataNode_MessageFormatter();
      config.ConfigType<global::ElveNo.AGameSnapshot_TurnSnapshot>().CustomFormatter = new AGameSnapshot_TurnSnapshotFormatter();
      config.ConfigType<global::ElveNo.AGameSnapshot_Event>().CustomFormatter = new AGameSnapshot_EventFormatter();
      config.ConfigType<global::ElveNo.AGameSnapshot_PerTurnPlayerInfo>().CustomFormatter = new AGameSnapshot_PerTurnPlayerInfoFormatter();
      config.ConfigType<global::ElveNo.AGameSnapshot_BasePlayerInfo>().CustomFormatter = new AGameSnapshot_BasePlayerInfoFormatter();
      config.ConfigType<global::ElveNo.AGameState>().CustomFormatter = new AGameStateFormatter();
      config.ConfigType<global::ElveNo.AEntityFreeIDInfo>().CustomFormatter = new AEntityFreeIDInfoFormatter();
      config.ConfigType<global::ElveNo.ACrisisHistoryEntry>().CustomFormatter = new ACrisisHistoryEntryFormatter();
      config.ConfigType<global::ElveNo.AGameResultLog>().CustomFormatter = new AGameResultLogFormatter();
      config.ConfigType<global::ElveNo.AGameResultLogEntry>().CustomFormatter = new AGameResultLogEntryFormatter();
      config.ConfigType<global::ElveNo.ALandmarkManagerState>().CustomFormatter = new ALandmarkManagerStateFormatter();
      config.ConfigType<global::ElveNo.AMapCreateParams>().CustomFormatter = new AMapCreateParamsFormatter();
      config.ConfigType<global::ElveNo.APlayerSetupState>().CustomFormatter = new APlayerSetupStateFormatter();
      config.ConfigType<global::ElveNo.AGameSetting>().CustomFormatter = new AGameSettingFormatter();
      config.ConfigType<global::ElveNo.ABiomeDataParam>().CustomFormatter = new ABiomeDataParamFormatter();
      config.ConfigType<global::ElveNo.ANetworkManagerState>().CustomFormatter = new ANetworkManagerStateFormatter();
      config.ConfigType<global::ElveNo.ACityState>().CustomFormatter = new ACityStateFormatter();
      config.ConfigType<global::ElveNo.ATradeEntry>().CustomFormatter = new ATradeEntryFormatter();
      config.ConfigType<global::ElveNo.ACulturePower>().CustomFormatter = new ACulturePowerFormatter();
      config.ConfigType<global::ElveNo.AParamHelper>().CustomFormatter = new AParamHelperFormatter();
      config.ConfigType<global::ElveNo.AGameAlertState>().CustomFormatter = new AGameAlertStateFormatter();
      config.ConfigType<global::ElveNo.AGoodsInfoLoader>().CustomFormatter = new AGoodsInfoLoaderFormatter();
      config.ConfigType<global::ElveNo.ALocationState>().CustomFormatter = new ALocationStateFormatter();
      config.ConfigType<global::ElveNo.ATerrainChunkRegenData>().CustomFormatter = new ATerrainChunkRegenDataFormatter();
      config.ConfigType<global::ElveNo.ARoadTrackerEntry>().CustomFormatter = new ARoadTrackerEntryFormatter();
      config.ConfigType<global::ElveNo.ADecorRemovalZoneState>().CustomFormatter = new ADecorRemovalZoneStateFormatter();
      config.ConfigType<global::ElveNo.ALooseMeshState>().CustomFormatter = new ALooseMeshStateFormatter();
      config.ConfigType<global::ElveNo.APlayerState>().CustomFormatter = new APlayerStateFormatter();
      config.ConfigType<global::ElveNo.APendingEventInfo>().CustomFormatter = new APendingEventInfoFormatter();
      config.ConfigType<global::ElveNo.AHierarchicalDebugCollection>().CustomFormatter = new AHierarchicalDebugCollectionFormatter();
      config.ConfigType<global::ElveNo.ADecisionHistory>().CustomFormatter = new ADecisionHistoryFormatter();
      // This is the only generic type registered, closed over string; the formatter class spells
      // the argument as _string.
      config.ConfigType<global::ElveNo.AWeightedValueTable<global::System.String>>().CustomFormatter = new AWeightedValueTable_stringFormatter();
      config.ConfigType<global::ElveNo.ADataAlert>().CustomFormatter = new ADataAlertFormatter();
      config.ConfigType<global::ElveNo.AArmyGroupControllerState>().CustomFormatter = new AArmyGroupControllerStateFormatter();
      config.ConfigType<global::ElveNo.AArmyGroup>().CustomFormatter = new AArmyGroupFormatter();
      config.ConfigType<global::ElveNo.AArmyStack>().CustomFormatter = new AArmyStackFormatter();
      config.ConfigType<global::ElveNo.AArmyGroupTask>().CustomFormatter = new AArmyGroupTaskFormatter();
      config.ConfigType<global::ElveNo.AArmyGroupSubtask>().CustomFormatter = new AArmyGroupSubtaskFormatter();
      config.ConfigType<global::ElveNo.AArmyGroupRole>().CustomFormatter = new AArmyGroupRoleFormatter();
      config.ConfigType<global::ElveNo.ATownState>().CustomFormatter = new ATownStateFormatter();
      config.ConfigType<global::ElveNo.ATileCoord>().CustomFormatter = new ATileCoordFormatter();
      config.ConfigType<global::ElveNo.ACombatProxyStaticData>().CustomFormatter = new ACombatProxyStaticDataFormatter();
      config.ConfigType<global::ElveNo.ACombatModifierProxy>().CustomFormatter = new ACombatModifierProxyFormatter();
      config.ConfigType<global::ElveNo.ACombatModifierCondition>().CustomFormatter = new ACombatModifierConditionFormatter();
      config.ConfigType<global::ElveNo.ABuffProxy>().CustomFormatter = new ABuffProxyFormatter();
      config.ConfigType<global::ElveNo.APlayerAIState>().CustomFormatter = new APlayerAIStateFormatter();
      config.ConfigType<global::ElveNo.APlayerAIOperation_TakeCity>().CustomFormatter = new APlayerAIOperation_TakeCityFormatter();
      config.ConfigType<global::ElveNo.APlayerAIDataView>().CustomFormatter = new APlayerAIDataViewFormatter();
      config.ConfigType<global::ElveNo.ADataViewFront>().CustomFormatter = new ADataViewFrontFormatter();
      config.ConfigType<global::ElveNo.ADataViewEntity>().CustomFormatter = new ADataViewEntityFormatter();
      config.ConfigType<global::ElveNo.ADataViewArmy>().CustomFormatter = new ADataViewArmyFormatter();
      config.ConfigType<global::ElveNo.ACombatProxy>().CustomFormatter = new ACombatProxyFormatter();
      config.ConfigType<global::ElveNo.ACombatProxyDataEntry>().CustomFormatter = new ACombatProxyDataEntryFormatter();
      config.ConfigType<global::ElveNo.ATileState>().CustomFormatter = new ATileStateFormatter();
      config.ConfigType<global::ElveNo.WorkerInfo>().CustomFormatter = new WorkerInfoFormatter();
      config.ConfigType<global::ElveNo.ATileSlotState>().CustomFormatter = new ATileSlotStateFormatter();
      config.ConfigType<global::ElveNo.AGameDataEntry>().CustomFormatter = new AGameDataEntryFormatter();
      config.ConfigType<global::ElveNo.AGameDataStringEntry>().CustomFormatter = new AGameDataStringEntryFormatter();
      config.ConfigType<global::ElveNo.ACardChoice>().CustomFormatter = new ACardChoiceFormatter();
      config.ConfigType<global::ElveNo.ACardEffect>().CustomFormatter = new ACardEffectFormatter();
      config.ConfigType<global::ElveNo.AFilterEntry>().CustomFormatter = new AFilterEntryFormatter();
      config.ConfigType<global::ElveNo.ACardRequirement>().CustomFormatter = new ACardRequirementFormatter();
      config.ConfigType<global::ElveNo.AHierarchicalDebugDataNode_MessageAtCoord>().CustomFormatter = new AHierarchicalDebugDataNode_MessageAtCoordFormatter();
      config.ConfigType<global::ElveNo.AHierarchicalDebugDataNode_AIScore>().CustomFormatter = new AHierarchicalDebugDataNode_AIScoreFormatter();
      config.ConfigType<global::ElveNo.AHierarchicalDebugDataNode_AIScoreAtCoord>().CustomFormatter = new AHierarchicalDebugDataNode_AIScoreAtCoordFormatter();
      config.ConfigType<global::ElveNo.AHierarchicalDebugDataNode_EntityNote>().CustomFormatter = new AHierarchicalDebugDataNode_EntityNoteFormatter();
      config.ConfigType<global::ElveNo.AGameSnapshot_PerTurnCityInfo>().CustomFormatter = new AGameSnapshot_PerTurnCityInfoFormatter();
      config.ConfigType<global::ElveNo.AGameSnapshot_TownInfo>().CustomFormatter = new AGameSnapshot_TownInfoFormatter();
      config.ConfigType<global::ElveNo.AGameSnapshot_PerTurnOutpostInfo>().CustomFormatter = new AGameSnapshot_PerTurnOutpostInfoFormatter();
      config.ConfigType<global::ElveNo.AGameSnapshot_PerTurnVassalInfo>().CustomFormatter = new AGameSnapshot_PerTurnVassalInfoFormatter();
      config.ConfigType<global::ElveNo.AEntityInfoEntry>().CustomFormatter = new AEntityInfoEntryFormatter();
      config.ConfigType<global::ElveNo.AEntityInfo>().CustomFormatter = new AEntityInfoFormatter();
      // Last registration; it is also the last element of the AWorldState root set.
      config.ConfigType<global::ElveNo.AEntityNameTableState>().CustomFormatter = new AEntityNameTableStateFormatter();
    }

    /// <summary>
    /// Returns a new array on every call, so a caller may change it without affecting later calls.
    /// The root type is always element zero: AWorldState yields 86 types, AGameSnapshot yields 15.
    /// A null t throws NullReferenceException when FullName is read.
    /// </summary>
    public static Type[] GetRootSet_Internal(Type t)
    {
      // Matching uses the namespace-qualified FullName, so a type named AWorldState in any
      // namespace other than ElveNo falls through to the default case.
      switch(t.FullName)
      {
        // Covers every type registered in UseFormatters_Internal, so serializing from an
        // AWorldState root spans the whole registered set.
        case "ElveNo.AWorldState":
          return new Type[]{typeof(global::ElveNo.AWorldState),typeof(global::ElveNo.ACombatManagerState),typeof(global::ElveNo.ACombatCapture),typeof(global::ElveNo.ACombatCaptureRound),typeof(global::ElveNo.ACombatCaptureEvent),typeof(global::ElveNo.AEntityState),typeof(global::ElveNo.AGameDataState),typeof(global::ElveNo.ABuffState),typeof(global::ElveNo.BuffEffectEntry),typeof(global::ElveNo.ADeck),typeof(global::ElveNo.ACard),typeof(global::ElveNo.ATagDict),typeof(global::ElveNo.AGameSnapshot),typeof(global::ElveNo.AHierarchicalDebugDataNode_Message),typeof(global::ElveNo.AGameSnapshot_TurnSnapshot),typeof(global::ElveNo.AGameSnapshot_Event),typeof(global::ElveNo.AGameSnapshot_PerTurnPlayerInfo),typeof(global::ElveNo.AGameSnapshot_BasePlayerInfo),typeof(global::ElveNo.AGameState),typeof(global::ElveNo.AEntityFreeIDInfo),typeof(global::ElveNo.ACrisisHistoryEntry),typeof(global::ElveNo.AGameResultLog),typeof(global::ElveNo.AGameResultLogEntry),typeof(global::ElveNo.ALandmarkManagerState),typeof(global::ElveNo.AMapCreateParams),typeof(global::ElveNo.APlayerSetupState),typeof(global::ElveNo.AGameSetting),typeof(global::ElveNo.ABiomeDataParam),typeof(global::ElveNo.ANetworkManagerState),typeof(global::ElveNo.ACityState),typeof(global::ElveNo.ATradeEntry),typeof(global::ElveNo.ACulturePower),typeof(global::ElveNo.AParamHelper),typeof(global::ElveNo.AGameAlertState),typeof(global::ElveNo.AGoodsInfoLoader),typeof(global::ElveNo.ALocationState),typeof(global::ElveNo.ATerrainChunkRegenData),typeof(global::ElveNo.ARoadTrackerEntry),typeof(global::ElveNo.ADecorRemovalZoneState),typeof(global::ElveNo.ALooseMeshState),typeof(global::ElveNo.APlayerState),typeof(global::ElveNo.APendingEventInfo),typeof(global::ElveNo.AHierarchicalDebugCollection),typeof(global::ElveNo.ADecisionHistory),typeof(global::ElveNo.AWeightedValueTable<global::System.String>),typeof(global::ElveNo.ADataAlert),typeof(global::ElveNo.AArmyGroupControllerState),typeof(global::ElveNo.AArmyGroup),typeof(global::ElveNo.AArmyStack),typeof(global::ElveNo.AArmyGroupTask),typeof(global::ElveNo.AArmyGroupSubtask),typeof(global::ElveNo.AArmyGroupRole),typeof(global::ElveNo.ATownState),typeof(global::ElveNo.ATileCoord),typeof(global::ElveNo.ACombatProxyStaticData),typeof(global::ElveNo.ACombatModifierProxy),typeof(global::ElveNo.ACombatModifierCondition),typeof(global::ElveNo.ABuffProxy),typeof(global::ElveNo.APlayerAIState),typeof(global::ElveNo.APlayerAIOperation_TakeCity),typeof(global::ElveNo.APlayerAIDataView),typeof(global::ElveNo.ADataViewFront),typeof(global::ElveNo.ADataViewEntity),typeof(global::ElveNo.ADataViewArmy),typeof(global::ElveNo.ACombatProxy),typeof(global::ElveNo.ACombatProxyDataEntry),typeof(global::ElveNo.ATileState),typeof(global::ElveNo.WorkerInfo),typeof(global::ElveNo.ATileSlotState),typeof(global::ElveNo.AGameDataEntry),typeof(global::ElveNo.AGameDataStringEntry),typeof(global::ElveNo.ACardChoice),typeof(global::ElveNo.ACardEffect),typeof(global::ElveNo.AFilterEntry),typeof(global::ElveNo.ACardRequirement),typeof(global::ElveNo.AHierarchicalDebugDataNode_MessageAtCoord),typeof(global::ElveNo.AHierarchicalDebugDataNode_AIScore),typeof(global::ElveNo.AHierarchicalDebugDataNode_AIScoreAtCoord),typeof(global::ElveNo.AHierarchicalDebugDataNode_EntityNote),typeof(global::ElveNo.AGameSnapshot_PerTurnCityInfo),typeof(global::ElveNo.AGameSnapshot_TownInfo),typeof(global::ElveNo.AGameSnapshot_PerTurnOutpostInfo),typeof(global::ElveNo.AGameSnapshot_PerTurnVassalInfo),typeof(global::ElveNo.AEntityInfoEntry),typeof(global::ElveNo.AEntityInfo),typeof(global::ElveNo.AEntityNameTableState)};
        // All 15 types here also appear in the AWorldState set: the snapshot, its nested player,
        // turn, event, city, town, outpost and vassal records, the debug data node types and
        // ATileCoord.
        case "ElveNo.AGameSnapshot":
          return new Type[]{typeof(global::ElveNo.AGameSnapshot),typeof(global::ElveNo.AGameSnapshot_BasePlayerInfo),typeof(global::ElveNo.AGameSnapshot_TurnSnapshot),typeof(global::ElveNo.AGameSnapshot_Event),typeof(global::ElveNo.AGameSnapshot_PerTurnPlayerInfo),typeof(global::ElveNo.AHierarchicalDebugDataNode_AIScore),typeof(global::ElveNo.AHierarchicalDebugDataNode_MessageAtCoord),typeof(global::ElveNo.ATileCoord),typeof(global::ElveNo.AHierarchicalDebugDataNode_Message),typeof(global::ElveNo.AGameSnapshot_PerTurnCityInfo),typeof(global::ElveNo.AGameSnapshot_TownInfo),typeof(global::ElveNo.AGameSnapshot_PerTurnOutpostInfo),typeof(global::ElveNo.AGameSnapshot_PerTurnVassalInfo),typeof(global::ElveNo.AHierarchicalDebugDataNode_AIScoreAtCoord),typeof(global::ElveNo.AHierarchicalDebugDataNode_EntityNote)};
        // Any type without a case, including types that have a formatter but are not roots such as
        // AGameState, ends here.
        default:
          // The message uses the short Name while matching uses FullName, so an error for
          // ElveNo.AGameState reads "AGameState" with no namespace.
          throw new global::Ceras.Exceptions.CerasException("Cannot serialize the root type " + t.Name + " because it was not a known root set type when generating formatters");
      }
    }
    

    /// <summary>
    /// Public entry point for registration. The first call resolves the internal method and later
    /// calls reuse it. Calling this again on the same config runs every assignment again with fresh
    /// formatter instances.
    /// </summary>
    public static void UseFormatters(SerializerConfig config)
    {
      // The check runs on every call, so the reflection cost is paid only until a delegate has
      // been stored.
      if(_useDelegate == null)
      {
        // GetMethod with a bare name searches public members only. It throws
        // AmbiguousMatchException if an overload with the same name is added. If the target is
        // renamed or made non-public, m comes back null.
        var m = typeof(GeneratedFormatters).GetMethod("UseFormatters_Internal");

        // With m null nothing is cached, so each later call repeats the lookup and returns here
        // with no error and the config unchanged.
        if(m == null)
          return;  // Probably the case where all methods are stripped because they are not used.

        // Binds the static method directly. CreateDelegate throws ArgumentException if the
        // method's signature no longer fits Action<SerializerConfig>.
        _useDelegate = (Action<SerializerConfig>)Delegate.CreateDelegate(typeof(Action<SerializerConfig>), m);
      }

      // This runs right after a successful lookup as well, so the very first call both caches and
      // applies the registrations.
      _useDelegate?.Invoke(config);
    }

    /// <summary>
    /// Caches the delegate for GetRootSet_Internal. It is resolved separately from _useDelegate, so
    /// either one can be set while the other is still null.
    /// </summary>
    static Func<Type, Type[]> _rootSetDelegate;
    /// <summary>
    /// Returns null only when the reflection lookup fails; a CerasException for an unknown root
    /// still propagates to the caller. For example, GetRootTypes(typeof(ElveNo.AGameSnapshot))
    /// returns 15 types starting with AGameSnapshot.
    /// </summary>
    public static Type[] GetRootTypes(Type t)
    {
      // Same lazy pattern as UseFormatters: resolve once, then reuse the cached delegate on later
      // calls.
      if(_rootSetDelegate == null)
      {
        // Same lookup rules as in UseFormatters: only a public method with this exact name is
        // found, and an overload makes GetMethod throw.
        var m = typeof(GeneratedFormatters).GetMethod("GetRootSet_Internal");

        // Callers must handle null from here, which differs from the exception thrown for an
        // unknown type once the method has been found.
        if(m == null)
          return null;

        // Throws ArgumentException if GetRootSet_Internal stops matching Func<Type, Type[]>.
        _rootSetDelegate = (Func<Type, Type[]>)Delegate.CreateDelegate(typeof(Func<Type, Type[]>), m);
      }
      // Passes t through unchanged, so the FullName matching and the array contents are exactly
      // those of GetRootSet_Internal.
      return _rootSetDelegate?.Invoke(t);
    }
  }
}
