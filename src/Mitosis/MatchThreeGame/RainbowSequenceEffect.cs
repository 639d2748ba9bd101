using System.Collections.Generic;

namespace Mitosis.MatchThreeGame
{
	/// <summary>
	/// A rainbow bomb's beams: once its trigger fires, one beam goes to each target; when every
	/// beam has hit, the sequence is complete (the bomb then explodes) and the beams may finish.
	/// </summary>
	public class RainbowSequenceEffect : BaseEffect
	{
		private readonly List<BeamEffect> _beams = new List<BeamEffect>();
		private int _hits;

		protected override void OnReturnToFactory()
		{
			_beams.Clear();
			if (Parent != null)
			{
				Parent.RuidUnblockedEvent -= OnRuidTriggered;
			}
		}

		public override void StartEffect(ElementalAction action, float delay)
		{
			_hits = 0;
			if (Element.HasTrigger)
			{
				Parent.RuidUnblockedEvent += OnRuidTriggered;
			}
			else
			{
				Updater.ExecuteDelayed(StartBeams, delay);
			}
		}

		private void OnRuidTriggered(int ruid)
		{
			if (ruid != Element.TriggerRuid)
			{
				return;
			}
			Parent.RuidUnblockedEvent -= OnRuidTriggered;
			StartBeams();
		}

		private void StartBeams()
		{
			foreach (ActionElement.RainbowTarget target in Element.RainbowTargets)
			{
				_beams.Add(BeamEffect.CreateRainbowBeam(Parent, Element.Row, Element.Col, target, OnBeamHit));
			}
			if (_beams.Count == 0)
			{
				Complete();
				return;
			}
			foreach (BeamEffect beam in _beams.ToArray())
			{
				Parent.StartVisualEffect(beam);
			}
		}

		private void OnBeamHit(BeamEffect beam)
		{
			_hits++;
			if (_hits == _beams.Count)
			{
				Complete();
			}
		}

		private void Complete()
		{
			BeamEffect[] beams = _beams.ToArray();
			Parent.FinishEffect(this);
			foreach (BeamEffect beam in beams)
			{
				beam.NotifySequenceComplete();
			}
		}
	}
}
