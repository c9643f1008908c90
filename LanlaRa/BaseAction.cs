/*
 * A serializable test action: a name, conditions that AutoTestSystem checks in list order, and
 * operates it runs only when all those conditions pass. Equality compares the name and the two
 * lists with List's default equality, which is reference identity. Two actions with equal contents
 * but separate list instances are therefore unequal.
 */
using System.Collections.Generic;
using System;

namespace LanlaRa
{
    [Serializable]
    public class BaseAction
    {
        /// <summary>
        /// The parameterless constructor goes through the named one, so both lists are always
        /// created.
        /// </summary>
        public BaseAction() : this("DefaultName") { }
        public BaseAction(string name)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Conditions = new List<ActionCondition>();
            Operates = new List<ActionOperate>();
        }
        public string Name { get; set; }
        public List<ActionCondition> Conditions { get; set; }
        public List<ActionOperate> Operates { get; set; }

        public override bool Equals(object obj)
        {
            var action = obj as BaseAction;
            return action != null &&
                   Name == action.Name &&
                   EqualityComparer<List<ActionCondition>>.Default.Equals(Conditions, action.Conditions) &&
                   EqualityComparer<List<ActionOperate>>.Default.Equals(Operates, action.Operates);
        }

        /// <summary>
        /// Combines the name hash and both list reference hashes in a fixed order, which keeps it
        /// consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = -882240647;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + EqualityComparer<List<ActionCondition>>.Default.GetHashCode(Conditions);
            hashCode = hashCode * -1521134295 + EqualityComparer<List<ActionOperate>>.Default.GetHashCode(Operates);
            return hashCode;
        }
    }
}
