// Stand-in for the Catnap ORM: query criteria turned into SQL WHERE clauses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Catnap.Mapping;
using Catnap.Mapping.Impl;

namespace Catnap.Citeria.Conditions
{
	public interface ICriteria<T>
	{
		ICriteria<T> Equal(string column, object value);
		ICriteria<T> Equal(Expression<Func<T, object>> property, object value);
		ICriteria<T> NotEqual(string column, object value);
		ICriteria<T> Less(string column, object value);
		ICriteria<T> LessOrEqual(string column, object value);
		ICriteria<T> And(Action<ICriteria<T>> criteria);
		ICriteria<T> Or(Action<ICriteria<T>> criteria);
	}

	public class Criteria<T> : ICriteria<T>
	{
		readonly string junction;
		readonly List<Func<EntityMap, DbCommandSpec, string>> conditions = new List<Func<EntityMap, DbCommandSpec, string>>();

		public Criteria() : this(" AND ")
		{
		}

		Criteria(string junction)
		{
			this.junction = junction;
		}

		public ICriteria<T> Equal(string column, object value)
		{
			return Compare(map => column, "=", value);
		}

		public ICriteria<T> Equal(Expression<Func<T, object>> property, object value)
		{
			var member = PropertyMap.MemberOf(property).Name;
			return Compare(map => map.ColumnOf(member), "=", value);
		}

		public ICriteria<T> NotEqual(string column, object value)
		{
			return Compare(map => column, "<>", value);
		}

		public ICriteria<T> Less(string column, object value)
		{
			return Compare(map => column, "<", value);
		}

		public ICriteria<T> LessOrEqual(string column, object value)
		{
			return Compare(map => column, "<=", value);
		}

		public ICriteria<T> And(Action<ICriteria<T>> criteria)
		{
			return Group(" AND ", criteria);
		}

		public ICriteria<T> Or(Action<ICriteria<T>> criteria)
		{
			return Group(" OR ", criteria);
		}

		ICriteria<T> Compare(Func<EntityMap, string> column, string op, object value)
		{
			conditions.Add((map, spec) => column(map) + (value == null && op == "=" ? " IS NULL"
				: value == null && op == "<>" ? " IS NOT NULL" : " " + op + " " + spec.Param(value)));
			return this;
		}

		ICriteria<T> Group(string groupJunction, Action<ICriteria<T>> criteria)
		{
			var group = new Criteria<T>(groupJunction);
			criteria(group);
			conditions.Add((map, spec) =>
			{
				var sql = group.ToSql(map, spec);
				return sql.Length == 0 ? sql : "(" + sql + ")";
			});
			return this;
		}

		internal string ToSql(EntityMap map, DbCommandSpec spec)
		{
			return string.Join(junction, conditions.Select(c => c(map, spec)).Where(s => s.Length > 0));
		}
	}
}
