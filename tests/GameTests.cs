using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
	List<string> output = new List<string>();

	string Start(params string[] args)
	{
		Engine.Reset();
		Engine.Output = output.Add;
		Host.Start(args);
		return Host.Screen();
	}

	[Fact]
	public void StartShowsTheOpeningAndWaits()
	{
		string screen = Start("cpu", "level=3", "side=0", "movefirst=1");
		Assert.Contains(" 0   r  h  e  a  k  a  e  h  r ", screen);
		Assert.Contains(" 9   R  H  E  A  K  A  E  H  R ", screen);
		Assert.DoesNotContain("thinking", string.Join("\n", output));
	}
}
