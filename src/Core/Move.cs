namespace Core
{
	/// <summary>
	/// One frame of pointer input as InputService reports it.
	/// </summary>
	public struct Move
	{
		public bool pressed;
		public bool released;
		public float dx;
		public float dy;
		public float vx;
		public float vy;
	}
}
