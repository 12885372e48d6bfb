using System;
using System.Collections.Generic;
using ElveNo.Tests.Turns;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace ElveNo.Tests.UI
{
    public class UIProbeTests
    {
        private readonly ITestOutputHelper m_Out;
        public UIProbeTests(ITestOutputHelper o) { m_Out = o; }

        [Fact]
        public void Probe()
        {
            System.IO.StringWriter sw = new System.IO.StringWriter();
            System.IO.TextWriter old = Console.Error;
            Console.SetError(sw);
            AGame game = TurnWorld.Create(1, 1);
            TurnWorld.RunUntil(() => TurnWorld.IsActing(game, 1));
            HeadlessEngine.RunFrames(5);
            AUIManager.Instance.NextTurnButton.GetComponent<ANextTurnButton>().OnNextTurnClicked();
            TurnWorld.RunUntil(() => TurnWorld.IsActing(game, 2));
            TurnWorld.RunUntil(() => TurnWorld.IsActing(game, 1));
            Console.SetError(old);
            HashSet<string> seen = new HashSet<string>();
            foreach (string e in sw.ToString().Split("Exception: ")) { string k = e.Length > 200 ? e.Substring(0, 200) : e; if (seen.Add(k)) m_Out.WriteLine("EXC: " + (e.Length > 1200 ? e.Substring(0, 1200) : e)); }
        }
    }
}
