using System.Diagnostics;

namespace ElveNo
{
	/// <summary>
	/// Named timing scope: starts timing when created, Stop() ends it and adds the time to the
	/// total. Static (accumulating) profiles are created once and timed with Start/Stop pairs.
	/// </summary>
	public class AScopedProfile
	{
		public string Name;
		public bool Accumulate;
		public int Count;
		private readonly Stopwatch Timer = new Stopwatch();

		public AScopedProfile(string name, bool accumulate)
		{
			Name = name;
			Accumulate = accumulate;
			if (!accumulate)
			{
				Timer.Start();
			}
		}

		public void Start()
		{
			Timer.Start();
		}

		public void Stop()
		{
			if (Timer.IsRunning)
			{
				Timer.Stop();
				Count++;
			}
		}

		public double GetElapsedMilliseconds()
		{
			return Timer.Elapsed.TotalMilliseconds;
		}

		public override string ToString()
		{
			return string.Format("{0}: {1:F2} ms ({2})", Name, GetElapsedMilliseconds(), Count);
		}
	}
}
