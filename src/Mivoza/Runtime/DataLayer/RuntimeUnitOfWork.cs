/*
 * Gives each thread one shared session for nested work. The first Start on a thread wraps a new
 * Catnap UnitOfWork in Owned and remembers it, and later Starts on that thread return a Joined
 * that reuses its session and does nothing on Dispose. Disposing the Owned clears the slot and
 * disposes the real unit. Initialize must be called before the first Start.
 */
using System;
using Catnap;

namespace Mivoza.Runtime.DataLayer
{
	/// <summary>
	/// Units of work on the Mivoza runtime database, kept apart from the application's UnitOfWork.
	/// </summary>
	public static class RuntimeUnitOfWork
	{
		private static ISessionFactory factory;

		/// <summary>
		/// ThreadStatic gives each thread its own current unit, so work on another thread never
		/// joins this one.
		/// </summary>
		[ThreadStatic]
		private static IUnitOfWork current;

		public static void Initialize(ISessionFactory sessionFactory)
		{
			factory = sessionFactory;
		}

		public static IUnitOfWork Start()
		{
			if (current != null)
			{
				return new Joined(current.Session);
			}
			return current = new Owned(new UnitOfWork(factory));
		}

		private class Owned : IUnitOfWork
		{
			private readonly IUnitOfWork unitOfWork;

			public Owned(IUnitOfWork unitOfWork)
			{
				this.unitOfWork = unitOfWork;
			}

			public ISession Session
			{
				get { return unitOfWork.Session; }
			}

			public void Dispose()
			{
				// The slot is cleared before disposing, so the next Start on this thread opens a
				// fresh unit even if disposal throws.
				current = null;
				unitOfWork.Dispose();
			}
		}

		private class Joined : IUnitOfWork
		{
			private readonly ISession session;

			public Joined(ISession session)
			{
				this.session = session;
			}

			public ISession Session
			{
				get { return session; }
			}

			public void Dispose()
			{
			}
		}
	}
}
