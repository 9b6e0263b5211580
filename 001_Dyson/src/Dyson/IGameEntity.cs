namespace Dyson
{
	///<summary> Game entity interface for each object in groups </summary>
	interface IGameEntity
	{
		/// <summary>
		/// Both accessors are declared, so every implementer must allow Active to be written as
		/// well as read.
		/// </summary>
		bool Active
		{
			get;
			set;
		}

		///<summary>activates the entity and loads the attributes</summary>
		void Activate( Attributes a );

		///<summary> Update the state of entity. </summary>
		void Update( float time );

		///<summary> Render the entity </summary>
		void Render( float scale );
	}
}
