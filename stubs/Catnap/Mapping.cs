// Stand-in for the Catnap ORM: entity mappings (table, id, value, belongs-to and list properties).
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using Catnap.Mapping.Impl;

namespace Catnap.Mapping
{
	public enum Access
	{
		Property
	}

	public interface IDomainMappable
	{
		void Entity<T>(Action<IEntityMappable<T>> map);
	}

	public interface IEntityMappable<T>
	{
		void Table(string tableName);
		void Map(IPropertyMap<T> propertyMap);
	}

	internal class EntityMap
	{
		internal Type Type;
		internal string Table;
		internal PropertyMap Id;
		internal readonly List<PropertyMap> Properties = new List<PropertyMap>();

		internal string ColumnOf(string member)
		{
			foreach (var p in Properties)
				if (p.Member.Name == member && p.Kind != MapKind.List)
					return p.Column;
			return member;
		}
	}

	internal class DomainMap : IDomainMappable
	{
		readonly Dictionary<Type, EntityMap> entities = new Dictionary<Type, EntityMap>();

		public void Entity<T>(Action<IEntityMappable<T>> map)
		{
			var mappable = new EntityMappable<T>();
			map(mappable);
			entities[typeof(T)] = mappable.Result;
		}

		internal EntityMap For(Type type)
		{
			for (var t = type; t != null; t = t.BaseType)
				if (entities.TryGetValue(t, out var map))
					return map;
			throw new InvalidOperationException("Catnap: type not mapped: " + type.FullName);
		}
	}

	internal class EntityMappable<T> : IEntityMappable<T>
	{
		internal readonly EntityMap Result = new EntityMap { Type = typeof(T), Table = typeof(T).Name };

		public void Table(string tableName)
		{
			Result.Table = tableName;
		}

		public void Map(IPropertyMap<T> propertyMap)
		{
			var map = ((IMapInfo)propertyMap).Info;
			if (map.Kind == MapKind.Id)
				Result.Id = map;
			Result.Properties.Add(map);
		}
	}
}

namespace Catnap.Mapping.Impl
{
	public interface IPropertyMap<TEntity>
	{
	}

	internal enum MapKind { Id, Value, BelongsTo, List }

	internal interface IMapInfo
	{
		PropertyMap Info { get; }
	}

	internal class PropertyMap
	{
		internal readonly MapKind Kind;
		internal readonly MemberInfo Member;
		internal string Column;
		internal Type ItemType;
		internal string ParentColumn;

		internal PropertyMap(MapKind kind, LambdaExpression property)
		{
			Kind = kind;
			Member = MemberOf(property);
			Column = kind == MapKind.BelongsTo ? Member.Name + "Id" : Member.Name;
		}

		internal static MemberInfo MemberOf(LambdaExpression property)
		{
			var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
			return ((MemberExpression)body).Member;
		}

		internal Type Type
		{
			get { return Member is PropertyInfo p ? p.PropertyType : ((FieldInfo)Member).FieldType; }
		}

		internal object Get(object entity)
		{
			return Member is PropertyInfo p ? p.GetValue(entity) : ((FieldInfo)Member).GetValue(entity);
		}

		internal void Set(object entity, object value)
		{
			if (Member is PropertyInfo p)
				p.SetValue(entity, value);
			else
				((FieldInfo)Member).SetValue(entity, value);
		}
	}

	public class IdPropertyMap<TEntity, TProperty> : IPropertyMap<TEntity>, IMapInfo
	{
		readonly PropertyMap info;

		public IdPropertyMap(Expression<Func<TEntity, TProperty>> property)
		{
			info = new PropertyMap(MapKind.Id, property);
		}

		PropertyMap IMapInfo.Info { get { return info; } }

		public IdPropertyMap<TEntity, TProperty> Access(Access access)
		{
			return this;
		}
	}

	public class ValuePropertyMap<TEntity, TProperty> : IPropertyMap<TEntity>, IMapInfo
	{
		readonly PropertyMap info;

		public ValuePropertyMap(Expression<Func<TEntity, TProperty>> property)
		{
			info = new PropertyMap(MapKind.Value, property);
		}

		PropertyMap IMapInfo.Info { get { return info; } }

		public ValuePropertyMap<TEntity, TProperty> Column(string columnName)
		{
			info.Column = columnName;
			return this;
		}
	}

	public class BelongsToPropertyMap<TEntity, TReference> : IPropertyMap<TEntity>, IMapInfo
	{
		readonly PropertyMap info;

		public BelongsToPropertyMap(Expression<Func<TEntity, TReference>> property)
		{
			info = new PropertyMap(MapKind.BelongsTo, property);
		}

		PropertyMap IMapInfo.Info { get { return info; } }
	}

	public class ListPropertyMap<TEntity, TItem> : IPropertyMap<TEntity>, IMapInfo
	{
		readonly PropertyMap info;

		public ListPropertyMap(Expression<Func<TEntity, IEnumerable<TItem>>> property)
		{
			info = new PropertyMap(MapKind.List, property) { ItemType = typeof(TItem) };
		}

		PropertyMap IMapInfo.Info { get { return info; } }

		// Saves and deletes always cascade to the items.
		public ListPropertyMap<TEntity, TItem> CascadeSaves(bool cascade)
		{
			return this;
		}

		public ListPropertyMap<TEntity, TItem> CascadeDeletes(bool cascade)
		{
			return this;
		}

		// Lists are always loaded with their parent.
		public ListPropertyMap<TEntity, TItem> Lazy(bool lazy)
		{
			return this;
		}

		public ListPropertyMap<TEntity, TItem> ParentIdColumn(string columnName)
		{
			info.ParentColumn = columnName;
			return this;
		}
	}
}
