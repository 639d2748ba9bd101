/*
 * Animates a Transform toward targets set up in advance: world position, local scale, world
 * rotation, a Bezier path, a depth-driven scale and a depth-driven sideways shift. The Ease
 * methods read the Target's current state when called, so they fix the start points.
 * StartAnimation, stored as the action, resets the clock, applies the first frame and registers
 * OnEase with Updater. OnEase then advances by frame time until the envelope's duration passes,
 * snaps to the final values and calls the completion callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mitosis
{
	public class TransformEasingToggle : ActionToggle
	{
		public TransformEasingToggle(Transform target, float duration, EasingUtil.Type easing, List<Toggle> list) :
			base(null, list)
		{
			Target = target;
			// The envelope is built with 0 and 1 as its range and duration as its length;
			// ProcessEasement caps its output at 1.
			Envelope = new EasingUtil.Envelope(easing, 0.0, 1.0, duration);
			_action = StartAnimation;
			_easePosition = false;
		}

		public TransformEasingToggle(Transform target, float duration, EasingUtil.Type easing, params Toggle[] list) :
			base(null, list)
		{
			Target = target;
			Envelope = new EasingUtil.Envelope(easing, 0.0, 1.0, duration);
			_action = StartAnimation;
			_easePosition = false;
		}

		public Transform Target { get; private set; }
		public RectTransform RectTarget { get; private set; }
		public EasingUtil.Envelope Envelope { get; private set; }

		void StartAnimation(Action callback)
		{
			_animDoneCallback = callback;
			_action = StartAnimation;
			_currentTime = 0.0f;

			ProcessEasement();
			_updateAction = Updater.ExecuteUntilRemoved(OnEase);
		}

		void OnEase()
		{
			_currentTime += Time.deltaTime;
			ProcessEasement();

			// On the last frame, elapsed time may overshoot, so position, scale and rotation are
			// set exactly to their targets; the Bezier and depth-based effects get no such snap.
			if(_currentTime >= Envelope.Duration)
			{
				Updater.RemoveAction(_updateAction);

				_updateAction = null;

				if(_easePosition && (Target != null))
				{
					Target.position = _newPos;
				}

				if (_easeScale && (Target != null))
				{
					Target.localScale = _newScale;
				}

				if(_easeRotation && (Target != null))
				{
					Target.rotation = _newRotation;
				}

				_animDoneCallback();
			}
		}

		void ProcessEasement()
		{
			// Portion scales each delta: moving from (0,0,0) to (10,0,0), a portion of 0.5 places
			// the target at (5,0,0).
			float portion = Math.Min(1, (float)Envelope.Process(_currentTime));

			if (_easePosition && (Target != null))
			{
				Target.position = _oldPos + (_deltaPos * portion);
			}

			if(_easeScale && (Target != null))
			{
				Target.localScale = _oldScale + (_deltaScale * portion);
			}

			if(_easeZBasedScale && (Target != null))
			{
				// Scale grows as the target moves toward lower z, e.g. moving z from 10 to 8 with
				// 0.1 per unit multiplies the start scale (or the eased scale) by 1.2.
				float scaleFactor = 1f + (_oldPos.z - Target.position.z) * _deltaScalePerZ;
				// Applied after the scale ease, so it multiplies the eased scale rather than
				// overwriting it.
				Target.localScale = (_easeScale ? Target.localScale : _zBaseScale) * scaleFactor;
			}

			if(_easeRotation && (Target != null))
			{
				Target.rotation = Quaternion.Slerp(_oldRotation, _newRotation, portion);
			}

			// Runs after the linear position ease, so when both are enabled the Bezier point wins.
			if(_easeBezier && (Target != null))
			{
				Target.position = _bezier.Process(_currentTime);
			}

			// Pushes the target along its xy direction from the origin by an amount proportional
			// to how far z has dropped since the start.
			if(_easeFakePerspectiveShift)
			{
				Vector3 normalizedVec = new Vector3(Target.position.x, Target.position.y, 0f);
				normalizedVec.Normalize();
				float shiftDistance = (_oldPos.z - Target.position.z) * _deltaFakeShiftPerUnit;
				Target.position = Target.position + shiftDistance * normalizedVec;
			}
		}

		Action _animDoneCallback = null;
		double _currentTime = 0.0;
		UpdateableAction _updateAction = null;
		bool _easePosition = false;
		Vector3 _oldPos = new Vector3();
		Vector3 _newPos = new Vector3();
		Vector3 _deltaPos = new Vector3();
		bool _easeBezier = false;
		EasingUtil.BezierEnvelope _bezier = null;
		bool _easeScale = false;
		Vector3 _oldScale = new Vector3();
		Vector3 _newScale = new Vector3();
		Vector3 _deltaScale = new Vector3();

		bool _easeZBasedScale = false;
		float _deltaScalePerZ = 0f;
		Vector3 _zBaseScale = new Vector3();

		bool _easeFakePerspectiveShift = false;
		float _deltaFakeShiftPerUnit = 0f;

        bool _easeRotation = false;
		Quaternion _oldRotation = new Quaternion();
        Quaternion _newRotation = new Quaternion();

		public void EaseWorldPosition(Vector3 newWorldPosition)
		{
			_easePosition = true;
			_oldPos = Target.position;
			_newPos = newWorldPosition;
			_deltaPos = _newPos - _oldPos;
		}

		public void EaseScale(Vector3 newScale)
		{
			_easeScale = true;
			_oldScale = Target.localScale;
			_newScale = newScale;
			_deltaScale = _newScale - _oldScale;
		}

		public void EaseScaleBasedOnZ(float deltaScalePerZ)
		{
			_easeZBasedScale = true;
			// This shares _oldPos with EaseWorldPosition; whichever was called last sets both the
			// position start and the depth reference.
			_oldPos = Target.position;
			_zBaseScale = Target.localScale;
			_deltaScalePerZ = deltaScalePerZ;
		}

		public void EaseFakePerspectiveShift(float deltaFakeShiftPerUnit)
		{
			_easeFakePerspectiveShift = true;
			_deltaFakeShiftPerUnit = deltaFakeShiftPerUnit;
		}

		public void EaseWorldRotation(Quaternion newWorldRotation)
        {
            _easeRotation = true;
            _oldRotation = Target.rotation;
            _newRotation = newWorldRotation;
        }

		public void EaseBezier(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
		{
			_easeBezier = true;
			_bezier = new EasingUtil.BezierEnvelope(Envelope.Type, Envelope.Duration, p0, p1, p2, p3);
		}
	}
}
