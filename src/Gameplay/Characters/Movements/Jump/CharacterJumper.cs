/*
 * Turns jump requests into an upward speed on a CharacterGravity. It supports coyote time, which
 * allows a jump shortly after leaving the ground, and input buffering, where a press shortly
 * before landing still counts. Jump only arms the buffer timer. Update must run each frame to fire
 * the jump and count both timers down.
 */
using System;
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Ground;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements.Jump
{
	public class CharacterJumper
	{
		private readonly IGroundChecker _groundChecker;
		private readonly CharacterGravity _characterGravity;
		private readonly float _jumpHeight;
		private readonly float _gravity;
		private readonly float _coyoteTime;
		private readonly float _jumpBufferTime;

		private bool _jumpConsumed;
		private float _coyoteTimer;
		private float _jumpBufferTimer;
		
		public CharacterJumper(
			IGroundChecker groundChecker,
			CharacterGravity characterGravity,
			float jumpHeight,
			float gravity,
			float coyoteTime = 0.12f,
			float jumpBufferTime = 0.12f)
		{
			// Height must be finite and positive, and gravity finite and negative, so the
			// square-root term in ExecuteJump is positive. Coyote time may be zero, which turns it
			// off, but the buffer time must be positive or a press would never register.
			if (float.IsNaN(jumpHeight) || 
			    float.IsInfinity(jumpHeight) || 
			    jumpHeight <= 0f)
				throw new ArgumentOutOfRangeException(nameof(jumpHeight));

			if (float.IsNaN(gravity) ||
				float.IsInfinity(gravity) ||
				gravity >= 0f)
				throw new ArgumentOutOfRangeException(nameof(gravity));

			if (coyoteTime < 0f ||
				jumpBufferTime <= 0f || 
				float.IsNaN(coyoteTime) || 
				float.IsNaN(jumpBufferTime) || 
				float.IsInfinity(coyoteTime) || 
				float.IsInfinity(jumpBufferTime))
				throw new ArgumentOutOfRangeException(nameof(coyoteTime));

			_groundChecker = groundChecker;
			_characterGravity = characterGravity;
			_jumpHeight = jumpHeight;
			_gravity = gravity;
			_coyoteTime = coyoteTime;
			_jumpBufferTime = jumpBufferTime;
		}

		public void Jump() => _jumpBufferTimer = _jumpBufferTime;

		/// <summary>
		/// Clears both timers and the consumed flag, which drops any buffered press.
		/// </summary>
		internal void Reset()
		{
			_jumpBufferTimer = 0f;
			_coyoteTimer = 0f;
			_jumpConsumed = false;
		}
		
		public void Update(float deltaTime)
		{
			// The consumed flag clears only once the character is grounded and not rising. Frames
			// right after takeoff that still touch ground therefore cannot grant a second jump.
			if (_groundChecker.IsGrounded &&
			    _characterGravity.VerticalVelocity <= 0f)
				_jumpConsumed = false;
			
			if (_groundChecker.IsGrounded && !_jumpConsumed)
				_coyoteTimer = _coyoteTime;

			// Timers are decremented after this check, so a press made this frame fires in the
			// same Update if grounded or within coyote time.
			if (_jumpBufferTimer > 0f && !_jumpConsumed)
			{
				if (_groundChecker.IsGrounded || _coyoteTimer > 0f)
					ExecuteJump();
			}

			_coyoteTimer = Mathf.Max(0f, _coyoteTimer - deltaTime);
			_jumpBufferTimer = Mathf.Max(0f, _jumpBufferTimer - deltaTime);
		}

		private void ExecuteJump()
		{
			_jumpBufferTimer = 0f;
			_coyoteTimer = 0f;
			_jumpConsumed = true;

			// Speed needed to reach the target height is v = sqrt(2·h·|g|). A height of 1.2 with
			// gravity -20 gives sqrt(48), about 6.93 upward.
			var jumpVelocity = Mathf.Sqrt(_jumpHeight * -2f * _gravity);
			_characterGravity.SetVerticalVelocity(jumpVelocity);
		}
	}
}
