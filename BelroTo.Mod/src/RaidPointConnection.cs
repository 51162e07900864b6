/*
 * Draws the line between two capture point buttons, with colour and thickness showing how many of
 * its two ends are attacker-captured. Every create and update re-reads both buttons' screen
 * positions and states, so FromPoint and ToPoint must be assigned before the control is created.
 */
using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
	public class RaidPointConnection : Control
	{
		private static Material _material = Assets.Get<Material>("core/default");

		public RaidCapturePointButton FromPoint, ToPoint;

		private const float HEIGHT = 10f;
		private const float CONNECTION_HEIGHT = 20f;

		public RaidPointConnection()
		{
			this.SuppressedInput = true;
		}



		protected override void OnCreate()
		{
			base.OnCreate();
			Draw();
		}

		protected override void OnUpdate()
		{
			base.OnUpdate();
			Draw();
		}

		private void Draw()
		{
			// Vector from FromPoint to ToPoint; half of it gives the midpoint, so ends at
			// (100,100) and (300,200) put the control at (200,150).
			var fromPosition = ToPoint.ScreenPosition - FromPoint.ScreenPosition;
			var midPosition = new Point(this.FromPoint.ScreenPosition.X + (fromPosition.X / 2), this.FromPoint.ScreenPosition.Y + (fromPosition.Y / 2));
			int attackedPoints = 0;

			// 0, 1 or 2 captured ends give faint black, solid black, or red at double thickness.
			if (FromPoint.GetState() == RaidCaptureState.AttackerCaptured)
				attackedPoints++;
			if (ToPoint.GetState() == RaidCaptureState.AttackerCaptured)
				attackedPoints++;

			Color color = Gui1.Colors.Black.Alpha(75);
			if (attackedPoints == 1)
			{
				color = Gui1.Colors.Black.Alpha(200);
			}

			if (attackedPoints == 2)
			{
				color = Gui1.Colors.Red.Alpha(200);
			}

			float length = Length(fromPosition);
			float height = attackedPoints == 2 ? CONNECTION_HEIGHT : HEIGHT;
			// Rotation of the segment pointing from FromPoint towards ToPoint.
			float angle = Mathf.Atan2(fromPosition.Y, fromPosition.X);
			this.Position = midPosition;
			// A square sized to the larger of length and thickness keeps the rotated segment
			// inside the control.
			this.Size = new Sdk.Gui.Size(
				Mathf.Max(length, height),
				Mathf.Max(length, height));

			this.ControlContainer.ClearParts();

			this.ControlContainer.AddPart(
				_material,
				color, 
				((FromPoint.Size.Width - this.Size.Width) / 2), FromPoint.Size.Height / 2,
				length, height, angle, 0.5f);
		}

		public void RedrawConnection()
		{
			this.Invalidate();
		}

		/// <summary>
		/// Euclidean length, so a difference of (3,4) gives 5.
		/// </summary>
		private float Length(Point diff)
		{
			return Mathf.Sqrt((diff.X*diff.X) + (diff.Y*diff.Y));
		}

	}
}
