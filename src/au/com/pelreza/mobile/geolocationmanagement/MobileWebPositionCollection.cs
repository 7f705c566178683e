/*
 * Serializable wrapper around an array of MobileWebPosition.
 */
using System;

namespace au.com.pelreza.mobile.geolocationmanagement
{
	[Serializable]
	public class MobileWebPositionCollection 
	{
		private MobileWebPosition[] positions; // java.util.List

		/// <summary>
		/// Stores the array reference as passed, so later changes to the caller's array show
		/// through Positions.
		/// </summary>
		public MobileWebPositionCollection(MobileWebPosition[] positions)
		{
			this.positions = positions;
		}

		public MobileWebPosition[] Positions
		{
			get { return positions; }
			set { positions = value; }
		}
	}
}
