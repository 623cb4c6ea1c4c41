// Stand-in for the LLBLGen Pro runtime: entity collections and the predicates that filter them in memory
// and in SQL.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;

namespace SD.LLBLGen.Pro.ORMSupportClasses
{
    public interface IPredicate
    {
        bool Matches(EntityBase2 entity);

        /// <summary>
        /// The WHERE clause text, its values added to the command as parameters.
        /// </summary>
        string ToQueryText(DbCommand command);
    }

    public class FieldCompareValuePredicate : IPredicate
    {
        private readonly string _fieldName;
        private readonly object _value;
        private readonly bool _negate;

        public FieldCompareValuePredicate(string fieldName, object value, bool negate)
        {
            _fieldName = fieldName;
            _value = value;
            _negate = negate;
        }

        public bool Matches(EntityBase2 entity)
        {
            return Equals(entity.Fields[_fieldName].CurrentValue, _value) != _negate;
        }

        public string ToQueryText(DbCommand command)
        {
            if (_value == null)
                return String.Format("{0} IS {1}NULL", _fieldName, _negate ? "NOT " : "");
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = String.Format("@p{0}", command.Parameters.Count);
            parameter.Value = _value;
            command.Parameters.Add(parameter);
            return String.Format("{0} {1} {2}", _fieldName, _negate ? "<>" : "=", parameter.ParameterName);
        }
    }

    /// <summary>
    /// All of its predicates must match.
    /// </summary>
    public class PredicateExpression : IPredicate
    {
        private readonly List<IPredicate> _predicates = new List<IPredicate>();

        public PredicateExpression(IPredicate predicate)
        {
            _predicates.Add(predicate);
        }

        /// <summary>
        /// Each added predicate is joined with AND in this stub. LLBLGen's PredicateExpression also
        /// offers AddWithOr to join with OR, which has no counterpart here.
        /// </summary>
        public PredicateExpression Add(IPredicate predicate)
        {
            _predicates.Add(predicate);
            return this;
        }

        public bool Matches(EntityBase2 entity)
        {
            return _predicates.TrueForAll(p => p.Matches(entity));
        }

        public string ToQueryText(DbCommand command)
        {
            List<string> parts = _predicates.ConvertAll(p => p.ToQueryText(command));
            return String.Format("({0})", String.Join(" AND ", parts));
        }
    }

    public class EntityCollection<T> : Collection<T>, IDisposable where T : EntityBase2
    {
        /// <summary>
        /// The indexes of the entities that match, in collection order.
        /// </summary>
        public List<int> FindMatches(IPredicate filter)
        {
            List<int> matches = new List<int>();
            for (int i = 0; i < Count; i++)
            {
                if (filter.Matches(this[i]))
                    matches.Add(i);
            }
            return matches;
        }

        public void Dispose()
        {
            Clear();
        }
    }
}
