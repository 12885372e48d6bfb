/*
 * Value type pairing an army group role with a behavior, comparing and hashing on both fields so
 * it can serve as a dictionary or set key.
 */
using System;

namespace ElveNo {
    public struct StackTypePreference : IEquatable<StackTypePreference> {
        public AArmyGroupRoleType Role;
        public BehaviorType Behavior;

        /// <summary>
        /// Behavior defaults to BT_None, so a role-only preference equals one built with BT_None
        /// passed explicitly.
        /// </summary>
        public StackTypePreference(AArmyGroupRoleType rt, BehaviorType bt = BehaviorType.BT_None) {
            Role = rt;
            Behavior = bt;
        }

        public override bool Equals(object obj) {
            if(!(obj is StackTypePreference)) {
                return false;
            }

            var other = (StackTypePreference)obj;
            return Equals(other);
        }

        public bool Equals(StackTypePreference other) {
            return Role == other.Role && Behavior == other.Behavior;
        }

        public override int GetHashCode() {
            // The tuple hash combines both fields, matching Equals.
            return (Role, Behavior).GetHashCode();
        }

        public static bool operator ==(StackTypePreference lhs, StackTypePreference rhs) {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(StackTypePreference lhs, StackTypePreference rhs) {
            return !(lhs == rhs);
        }

        public override string ToString() {
            // Behavior is printed only for AGR_Behavior, so under other roles two unequal values
            // can print identically.
            if(Role == AArmyGroupRoleType.AGR_Behavior) {
                return string.Format("[{0}:{1}]", Role, Behavior);
            } else {
                return string.Format("[{0}]", Role);
            }
        }
    }
}
