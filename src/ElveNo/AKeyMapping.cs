using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using System;
using UnityEngine.UI;
using TMPro;

namespace ElveNo
{
    public class AKeyMappings
    {
        [XmlArrayItem(ElementName = "KeyMapping")]
        public List<AKeyBindMapping> KeyMappings;

        public AKeyMappings()
        {
            // The list is created here so a freshly constructed or deserialized object never holds
            // a null list.
            this.KeyMappings = new List<AKeyBindMapping>();
        }
    }

    public class AKeyBindMapping
    {
        [XmlAttribute("hotkey")]
        public HotkeyType Hotkey;
        [XmlAttribute("primary")]
        public KeyCode PrimaryKey;
        [XmlAttribute("secondary")]
        public KeyCode SecondaryKey;
        [XmlIgnore]
        [XmlAttribute("context")]
        public HotkeyContext Context;
    }

    public class AHotKeyMappingEntry : MonoBehaviour
    {
        public TextMeshProUGUI Description;
        public TextMeshProUGUI PrimaryKeyLabel;
        public TextMeshProUGUI SecondaryKeyLabel;
        public Button PrimaryKeyButton;
        public Button SecondaryKeyButton;
        public Button ResetDefaultButton;
    }

    public class AKeyCodePair
    {
        public HotkeyContext Context;
        public KeyCode Primary;
        public KeyCode Secondary;
        public AKeyCodePair()
        {
        }

        public AKeyCodePair(KeyCode keyCodeToSet, bool isForPrimary = true)
        {
            SetKeyCode(keyCodeToSet, isForPrimary);
        }

        public AKeyCodePair(KeyCode primary, KeyCode secondary)
        {
            SetKeyCode(primary, true);
            SetKeyCode(secondary, false);
        }

        public bool GetKey()
        {
            // Either key is enough; KeyCode.None is never reported as held.
            if (Input.GetKey(Primary))
            {
                return true;
            }
            if (Input.GetKey(Secondary))
            {
                return true;
            }
            return false;
        }

        public bool GetKeyDown()
        {
            if (Input.GetKeyDown(Primary))
            {
                return true;
            }
            if (Input.GetKeyDown(Secondary))
            {
                return true;
            }
            return false;
        }

        public bool GetKeyUp()
        {
            if (Input.GetKeyUp(Primary))
            {
                return true;
            }
            if (Input.GetKeyUp(Secondary))
            {
                return true;
            }
            return false;
        }

        public bool IsBound()
        {
            // A pair counts as bound if either key is set.
            if (Primary != KeyCode.None)
            {
                return true;
            }

            if (Secondary != KeyCode.None)
            {
                return true;
            }

            return false;
        }

        public KeyCode GetKeyCode(bool isForPrimary = true, bool getBestResult = false)
        {
            KeyCode toRet = KeyCode.None;

            // Take a pair with Primary None and Secondary F. Asking for the primary returns None,
            // or F when getBestResult is true.
            if (isForPrimary)
            {
                if (Primary != KeyCode.None)
                {
                    toRet = Primary;
                }
                else if (getBestResult && Secondary != KeyCode.None)
                { // "best" for the primary is the secondary when no primary key is set.
                    toRet = Secondary;
                }
            }
            else
            {
                if (Secondary != KeyCode.None)
                {
                    toRet = Secondary;
                }
                else if (getBestResult && Primary != KeyCode.None)
                { // "best" for the secondary is the primary when no secondary key is set.
                    toRet = Primary;
                }
            }


            return toRet;
        }

        public void SetKeyCode(KeyCode keyCodeToSet, bool isForPrimary = true)
        {
            if (isForPrimary)
            {
                Primary = keyCodeToSet;
            }
            else
            {
                Secondary = keyCodeToSet;
            }
        }

        public bool IsMatchingContext(HotkeyContext context)
        {
            // None is checked first, so a binding with context None never matches, not even
            // against All.
            if (Context == HotkeyContext.None || context == HotkeyContext.None)
            {
                return false;
            }
            else if (Context == HotkeyContext.All || context == HotkeyContext.All)
            {
                // All on either side matches any context that is not None.
                return true;
            }
            else
            {
                return Context == context;
            }
        }

        public static AKeyCodePair GetKeyCodePairFromIntegers(int primaryKey = 0, int secondaryKey = 0)
        {
            KeyCode primary = KeyCode.None;
            // Integers that are not defined KeyCode values become KeyCode.None instead of an
            // out-of-range enum. Both default to 0, which gives an unbound pair.
            if (Enum.IsDefined(typeof(KeyCode), primaryKey))
            {
                primary = (KeyCode)primaryKey;
            }

            KeyCode secondary = KeyCode.None;
            if (Enum.IsDefined(typeof(KeyCode), secondaryKey))
            {
                secondary = (KeyCode)secondaryKey;
            }

            return new AKeyCodePair(primary, secondary);
        }
    }


    [Serializable]
    [XmlInclude(typeof(AHierarchicalDebugDataNode_Message))]
    [XmlInclude(typeof(AHierarchicalDebugDataNode_MessageAtCoord))]//XmlInclude because it's an abstract data type.
    [XmlInclude(typeof(AHierarchicalDebugDataNode_AIScore))]
    [XmlInclude(typeof(AHierarchicalDebugDataNode_AIScoreAtCoord))]
    [XmlInclude(typeof(AHierarchicalDebugDataNode_EntityNote))]
    public abstract class AHierarchicalDebugDataNode
    {
        [NonSerialized]
        public bool FoldoutIsOpen;//Doesn't get serialized, it's UI feedback
        
        public List<AHierarchicalDebugDataNode> Children = new List<AHierarchicalDebugDataNode>();

        public abstract string GetContents();

        protected AHierarchicalDebugDataNode()
        {

        }

        public T GetAs<T>() where T : AHierarchicalDebugDataNode
        {
            // This returns null when the node is not a T; it does not throw.
            return this as T;
        }

        public override string ToString()
        {
            return this.GetType().ToString().Substring( 35 ) + ": " + GetContents();
        }
    }

    [Serializable]
    public class AHierarchicalDebugDataNode_Message : AHierarchicalDebugDataNode
    {
        public string Message;

        /// <summary>
        /// This parameterless constructor exists for XmlSerializer; code should use the other
        /// constructor.
        /// </summary>
        private AHierarchicalDebugDataNode_Message()
        {
        }

        public AHierarchicalDebugDataNode_Message( string message )
        {
            this.Message = message;
        }

        public override string GetContents()
        {
            return Message;
        }
    }

    [Serializable]
    public class AHierarchicalDebugDataNode_MessageAtCoord : AHierarchicalDebugDataNode
    {
        public string Message;
        public ATileCoord Coord;

        private AHierarchicalDebugDataNode_MessageAtCoord()
        {
        }

        public AHierarchicalDebugDataNode_MessageAtCoord( ATileCoord coord, string message )
        {
            this.Message = message;
            this.Coord = coord;
        }

        public override string GetContents()
        {
            return string.Format( "{0}: {1}", Coord, Message );
        }
    }

    [Serializable]
    public class AHierarchicalDebugDataNode_AIScore : AHierarchicalDebugDataNode
    {
        public float Score;
        public string Message;

        private AHierarchicalDebugDataNode_AIScore()
        {
        }

        public AHierarchicalDebugDataNode_AIScore( float score, string message )
        {
            this.Score = score;
            this.Message = message;
        }

        public void SetScore( float score )
        {
            this.Score = score;
        }

        public override string GetContents()
        {
            return string.Format( "{0} - {1}", Score, Message );
        }
    }

    [Serializable]
    public class AHierarchicalDebugDataNode_AIScoreAtCoord : AHierarchicalDebugDataNode
    {
        public float Score;
        public ATileCoord Coord;
        public string? Message;

        private AHierarchicalDebugDataNode_AIScoreAtCoord()
        {
        }

        public AHierarchicalDebugDataNode_AIScoreAtCoord( float score, ATileCoord coord, string? message = null )
        {
            this.Score = score;
            this.Message = message;
            this.Coord = coord;
        }

        public void SetScore( float score )
        {
            this.Score = score;
        }

        public override string GetContents()
        {
            if( Message != null )
            {
                return string.Format( "{0}: {1} - {2}", Coord, Score, Message );
            }
            else
            {
                return string.Format( "{0}: {1}", Coord, Score );
            }
        }
    }

    [Serializable]
    public class AHierarchicalDebugDataNode_EntityNote : AHierarchicalDebugDataNode
    {
        public int PlayerID = -1;
        public int EntityID = -1;
        public string EntityType = ("???");
        public ATileCoord EntityCoord = ATileCoord.Invalid;

        public float HealthFrac = -1f;
        public float UnitPower = -1f;
        public float HealthyPower = -1f;

        public string Message;

        public AHierarchicalDebugDataNode_EntityNote()
        {

        }

        public AHierarchicalDebugDataNode_EntityNote( int playerID, int entityID, string entityType, ATileCoord coord, float healthFrac, float unitPower, float healthyPower, string? message = null )
        {
            this.PlayerID = playerID;
            this.EntityID = entityID;
            this.EntityType = entityType;
            this.EntityCoord = coord;
            this.HealthFrac = healthFrac;
            this.UnitPower = unitPower;
            this.HealthyPower = healthyPower;
            this.Message = message;
        }

        public override string GetContents()
        {
            string buildString = string.Format( "{0}-{1}", EntityType, EntityID );

            // The -1 defaults mark data that was not set, and those parts are left out. For
            // example, a HealthFrac of 0.5 adds " (50%)".
            if( HealthFrac >= 0 )
            {
                buildString += string.Format( " ({0:F0}%)", HealthFrac * 100f );
            }

            // A power of zero is also left out. Within 0.001, the two powers print as one, e.g. "
            // (3 power)"; otherwise both print, e.g. " (2/3 power)".
            if( UnitPower > 0 )
            {
                if( Mathf.Abs(UnitPower-HealthyPower) < 0.001f ) //Pretty much equal.
                {
                    buildString += string.Format( " ({0} power)", UnitPower );
                }
                else
                {
                    buildString += string.Format( " ({0}/{1} power)", UnitPower, HealthyPower );
                }
            }

            if( EntityCoord.IsValid() )
            {
                buildString += string.Format( " @ {0}", EntityCoord );
            }

            // Both null and empty messages add nothing.
            if( !string.IsNullOrEmpty( Message ) )
            {
                buildString += (": " + Message);
            }

            return buildString;
        }
    }

    /// <summary>
    /// AHierarchicalDebugCollection - an observer for attaching heirarchical data for AI decisions; allows for hierarchical data to be logged,
    /// commented, and viewed in a debug tool - can be serialized to XML, though the XML will necessarily be ugly.
    /// 
    /// Note - we're pushing in "null" information intentionally at some points for debugging and information purposes, to later use various debug tools
    /// to check the various scores - it's why the accessors are typically marked as "?" - types.
    /// </summary>
    [Serializable]
    public class AHierarchicalDebugCollection
    {
        public AHierarchicalDebugDataNode Root;
        [XmlIgnore]
        public Stack<AHierarchicalDebugDataNode> NodeStack { get; private set; } = new Stack<AHierarchicalDebugDataNode>();

        //Keyed by name; a named node can be pushed back onto the stack later.
        [XmlIgnore]
        public Dictionary<string, AHierarchicalDebugDataNode> NamedNodes { get; private set; } = new Dictionary<string, AHierarchicalDebugDataNode>();

        //Special bookkeeping for messages to be added based on stack level.
        [XmlIgnore]
        public Dictionary<int, List<AHierarchicalDebugDataNode>> Conclusions { get; private set; } = new Dictionary<int, List<AHierarchicalDebugDataNode>>();

        public AHierarchicalDebugDataNode Current => NodeStack.Peek();
        public T CurrentAs<T>() where T : AHierarchicalDebugDataNode
        {
            // This is a direct cast, so a node of another type throws InvalidCastException. GetAs
            // returns null instead.
            return (T)Current;
        }

        public AHierarchicalDebugDataNode Last
        {
            get
            {
                var peek = Current;
                // Current throws on an empty stack rather than returning null. This returns null
                // when Current has no children yet.
                if( peek == null )
                {
                    return null;
                }
                else
                {
                    return Current.Children.LastOrDefault();
                }
            }
        }

        public T LastAs<T>() where T : AHierarchicalDebugDataNode
        {
            return (T)Last;
        }

        /// <summary>
        /// Used exclusively by the XmlSerializer.
        /// </summary>
        private AHierarchicalDebugCollection() { }

        public AHierarchicalDebugCollection( string collectionName )
        {
            // The root always starts as a Message node named after the collection, and it is the
            // bottom of the stack.
            Root = new AHierarchicalDebugDataNode_Message(collectionName);
            NodeStack.Push( Root );
        }

        /// <summary>
        /// This works a little funky - by default adds a new layer to the tree by taking the last added entry and considering it
        /// an open node that other nodes are added underneath.
        /// </summary>
        public AHierarchicalDebugCollection Push()
        {
            // The new level is the most recently added child of Current. If Current has no
            // children, nothing is pushed and the stack stays as it was.
            var parentNode = Last;
            if( parentNode != null )
            {
                NodeStack.Push( parentNode );
            }

            return this;
        }

        public AHierarchicalDebugCollection Pop()
        {
            // The root is never popped, so the stack always holds at least the root and Current
            // never sees an empty stack.
            if( !ReferenceEquals(NodeStack.Peek(), Root ) )
            {
                // Conclusions are keyed by the stack depth before popping and go to the node that
                // becomes the top afterwards. With a stack of Root, A, B (count 3), a conclusion
                // filed at level 3 is appended to A's children, after B.
                var atLevelMissingConclusion = Conclusions.TryGetValue(NodeStack.Count,out var conclusions);
                if( atLevelMissingConclusion )
                {
                    // The entry is removed before the pop so a later push back to this depth
                    // starts with no leftover conclusions.
                    Conclusions.Remove(NodeStack.Count);
                }

                NodeStack.Pop();//aggressively destroy as we're Concluding.

                if( conclusions != null )
                {
                    // These are added after every child that already exists, so they always come
                    // last under the new top.
                    NodeStack.Peek().Children.AddRange(conclusions);
                }
            }
            return this;
        }

        /// <summary>
        /// Toggles the current items foldout to reasonabily display details for the user.
        /// </summary>
        public AHierarchicalDebugCollection SetFoldout( bool v = true )
        {
            // This only sets the UI flag on the current top; the stack does not change.
            Current.FoldoutIsOpen = v;
            return this;
        }

        /// <summary>
        /// This is currently only usable to save references to the most recently added node. Might be changed later.
        /// </summary>
        public AHierarchicalDebugCollection NameLast( string name )
        {
            var peek = Last;
            if(peek != null)
            {
                // An existing entry with the same name is overwritten. If Current has no children,
                // nothing is stored.
                NamedNodes[name] = peek;
            }
            return this;
        }

        /// <summary>
        /// Swaps out the stack top for the node to referred to, creating a 'incomplete' relationship. This may not work as you'd expect
        /// if you've pushed things onto the stack since setting the top.
        /// </summary>
        public AHierarchicalDebugCollection PushNamedNode( string name )
        {
            if( NamedNodes.TryGetValue( name, out var namedNode ) )
            {
                // An unknown name leaves the stack unchanged and throws nothing.
                NodeStack.Push( namedNode );
            }
            return this;
        }

        /// <summary>
        /// Used in case of partial debug tools usages - building out Named Nodes, but not necessarily having them there when you need them.
        /// Your best bet is to automatically push a Message, mark it as Named, and then push that node.
        /// </summary>
        public AHierarchicalDebugCollection PushOrCreateNamedNode( string name, string messageIfMissing )
        {
            if( NamedNodes.TryGetValue( name, out var namedNode ) )
            {
                NodeStack.Push( namedNode );
            }
            else
            {
                // The order matters here. NameLast and Push both act on the last child, so the
                // message has to be added first so that it becomes that child.
                this.AddMessage( messageIfMissing );
                this.NameLast( name );
                this.Push();
            }
            return this;
        }

        /// <summary>
        /// Returns a handle that when used with C#'s using pattern, will ensure that you are popped.
        /// Usage:
        ///  var history = new AHierarchicalDebugCollection( "name" ).Push();//New Collection to handle messages, push to ensure messages are under the root node and not the root node itself.
        ///  using( history.GetPopHandle() )
        ///  {
        ///     //Add things to history...
        ///  }
        ///  history.SetFoldout();
        /// </summary>
        public AHierarchicalDebugPopHandle GetPopHandle()
        {
            // The handle captures the node on top at this moment. Call Push before this so the
            // handle unwinds that pushed node and not something above it.
            return new AHierarchicalDebugPopHandle( this, this.Current );
        }

        /// <summary>
        /// Adds a simple message node to the tree without changing the stack.
        /// </summary>
        public AHierarchicalDebugCollection AddMessage( string message )
        {
            // The new node becomes Last, so a following Push or NameLast acts on it.
            this.Current.Children.Add( new AHierarchicalDebugDataNode_Message( message ) );
            return this;
        }

        /// <summary>
        /// This will be added to the target parent when you pop, so it very much is the 'last' thing considered.
        /// </summary>
        public AHierarchicalDebugCollection AddConclusion(string message, int depth = 0)
        {
            //If we're already at the target depth then just add a message, since conclusions above it will (should) have been cleared and the user
            //is calling this to cover up not using proper Pop (Or the language not giving access to it.)
            if (NodeStack.Count - depth <= 1)
            {
                AddMessage(message);
            }
            else
            {//We add however many frames up as indicated.
                // Depth counts frames up from the current top. With a count of 4 and depth 1, the
                // level is 3, so the message is attached when the node at depth 3 is popped. Once
                // count minus depth reaches 1 or less, no pop would ever deliver it, so it is
                // added straight to Current instead.
                int level = NodeStack.Count - depth;
                if(!Conclusions.ContainsKey(level))
                {
                    // A list is created only the first time a level is used; later conclusions for
                    // the same level keep the order they were added in.
                    Conclusions[level] = new List<AHierarchicalDebugDataNode>();
                }
                Conclusions[level].Add(new AHierarchicalDebugDataNode_Message(message));
            }
            return this;
        }

        /// <summary>
        /// Adds a simple message at the location given.
        /// </summary>
        public AHierarchicalDebugCollection AddMessageAtCoord( ATileCoord coord, string message )
        {
            this.Current.Children.Add( new AHierarchicalDebugDataNode_MessageAtCoord(coord,message) );
            return this;
        }

        /// <summary>
        /// Adds a message with a score - does not change the stack. Positive/Negative scores highlighed in debug tool.
        /// </summary>
        public AHierarchicalDebugCollection AddScore( float score, string message )
        {
            this.Current.Children.Add( new AHierarchicalDebugDataNode_AIScore( score, message ) );
            return this;
        }

        /// <summary>
        /// Adds a score that was calculated at a given location.
        /// </summary>
        public AHierarchicalDebugCollection AddAIScoreAtCoord( float score, ATileCoord coord, string? message = null )
        {
            this.Current.Children.Add( new AHierarchicalDebugDataNode_AIScoreAtCoord( score, coord, message ) );
            return this;
        }

        /// <summary>
        /// Adds specific information about the entity we're choosing/reasoning about - additions are specific to the type
        /// of Entity being logged.
        /// </summary>
        public AHierarchicalDebugCollection AddEntityNote( AEntity entity, string? message = null )
        {
            this.Current.Children.Add( CreateEntityNote(entity, message ) );
            return this;
        }

        /// <summary>
        /// Adds details about a given Army Group, which may include all member stacks.
        /// </summary>
        public AHierarchicalDebugCollection AddArmyGroup( AArmyGroup group, bool details = true, string? message = null )
        {
            // If the group is null, the builder returns null and nothing is added.
            var node = Build_ArmyGroupNode( group, details );
            if( node != null )
            {
                if( !String.IsNullOrEmpty( message ) )
                {
                    // The extra message is appended to the generated header with " - ".
                    node.Message = node.Message + " - " + message;
                }

                this.Current.Children.Add( node );
            }

            return this;
        }

        /// <summary>
        /// Adds details about a given stack, and typically including details of all sub-units.
        /// </summary>
        public AHierarchicalDebugCollection AddArmyStack( AArmyStack stack, bool details = true, string? message = null )
        {
            // If the stack is null, nothing is added.
            var node = Build_ArmyStackNode( stack, details );
            if( node != null )
            {
                if( !String.IsNullOrEmpty( message ) )
                {
                    node.Message = node.Message + " - " + message;
                }

                this.Current.Children.Add( node );
            }

            return this;
        }

        protected AHierarchicalDebugDataNode_Message? Build_ArmyGroupNode( AArmyGroup group, bool details = true )
        {
            if( group != null )
            {
                var groupNote = new AHierarchicalDebugDataNode_Message( $"Army Group {group.ID} ({group.Stacks.Count} stacks) Role: {group.Role?.DebugRoleName()} Front: {group.Role?.FrontID}" );
                if( details )
                {
                    // Each member stack is always built with details, whatever details was passed
                    // for the group.
                    foreach( var stack in group.Stacks )
                    {
                        var stackNode = Build_ArmyStackNode( stack, details: true );
                        if( stackNode != null )
                        {
                            groupNote.Children.Add( stackNode );
                        }
                    }

                    if( group.Role != null )
                    {
                        var roleNote = new AHierarchicalDebugDataNode_Message( "Current Role: " + group.Role.DebugRoleName() );
                        groupNote.Children.Add( roleNote );
                    }

                    if( group.CurrentTask != null )
                    {
                        var taskNote = new AHierarchicalDebugDataNode_Message( $"Current Task: {group.CurrentTask.TaskType} @ {group.CurrentTask.TargetCoord}" );
                        groupNote.Children.Add( taskNote );
                    }
                }
                return groupNote;
            }
            return null;
        }

        protected AHierarchicalDebugDataNode_MessageAtCoord? Build_ArmyStackNode( AArmyStack stack, bool details = true )
        {
            if( stack != null )
            {
                // The unit count in the header comes from the filled list, so it matches the units
                // added below it.
                List<AEntityCharacter> entities = new List<AEntityCharacter>();
                stack.GetUnits( entities );
                var stackNote = new AHierarchicalDebugDataNode_MessageAtCoord( stack.TileCoord, $"Army Stack {stack.StackID} ({entities.Count} units)" );

                if( details )
                {
                    foreach( var unit in entities )
                    {
                        var unitNote = CreateEntityNote( unit );
                        stackNote.Children.Add( unitNote );
                        // For each containing unit, the contained unit is noted under that unit's
                        // note.
                        if( unit.IsContaining() )
                        {
                            var innerNote = CreateEntityNote( unit.GetContainedUnit( true ) );
                            unitNote.Children.Add( innerNote );
                        }
                    }
                }

                return stackNote;
            }
            return null;
        }

        public static AHierarchicalDebugDataNode_EntityNote CreateEntityNote( AEntity entity, string? message = null )
        {
            // A null entity still produces a note, keeping the -1 and "???" defaults plus any
            // message.
            var entityNote = new AHierarchicalDebugDataNode_EntityNote();
            if( entity != null )
            {
                entityNote.PlayerID = entity.PlayerNum;
                entityNote.EntityID = entity.InstanceID;
                entityNote.EntityType = entity.TypeID;
                var loc = entity.GetLocation( true, true );
                // If there is no location, the note gets an invalid coord, so GetContents leaves
                // out the " @" part.
                entityNote.EntityCoord = loc != null ? loc.TileCoord : ATileCoord.MakeInvalid();

                if( entity is AEntityCharacter character )
                {
                    entityNote.HealthFrac = character.GetHealthFrac( false );
                    entityNote.UnitPower = character.GetCombatPower();
                    entityNote.HealthyPower = character.GetHealthyCombatPower();

                    if( character.IsContaining() )
                    {
                        var contained = character.GetContainedUnit( true );
                        // Only one level of containment is expanded. A contained unit that itself
                        // contains something is not added.
                        if( contained != null && !contained.IsContaining() )
                        {
                            var containedNote = CreateEntityNote( contained );
                            entityNote.Children.Add( containedNote ); // Note the contained unit beneath its container.
                            // The foldout is opened so the contained unit shows without expanding
                            // the note by hand.
                            entityNote.FoldoutIsOpen = true;
                        }
                    }
                }
            }

            entityNote.Message = message;

            return entityNote;
        }
    }

    /// <summary>
    /// Used for RAII-style scope, use a using block, with a call to collection.Push() before hand, as the handle will call pop 
    /// on dispose to balance out the stack.
    /// </summary>
    /// <code>
    /// var history = new AHierarchicalDebugCollection( "name" ).Push();//New Collection to handle messages, push to ensure messages are under the root node and not the root node itself.
    /// using( history.GetPopHandle() )
    ///{
    ///   //Add things to history...
    ///}
    ///  history.SetFoldout();
    /// </code>
    public class AHierarchicalDebugPopHandle : IDisposable
    {
        public AHierarchicalDebugCollection OwningCollection;
        public AHierarchicalDebugDataNode NodeToPop;

        public AHierarchicalDebugPopHandle( AHierarchicalDebugCollection col, AHierarchicalDebugDataNode node )
        {
            OwningCollection = col;
            NodeToPop = node;
        }

        public void Dispose()
        {
            if( OwningCollection == null || NodeToPop == null )
            {
                return;
            }

            //Pop until we pop the node off of the stack - handling if there are extra pushes somewhere in LIFO fashion.
            while( !ReferenceEquals( OwningCollection.Current, OwningCollection.Root ) && OwningCollection.NodeStack.Contains( NodeToPop ) )
            {
                OwningCollection.Pop();
            }
        }
    }
}
