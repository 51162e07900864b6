// The SDK's own pieces (BelroTo.Sdk) as the mod uses them: a GUI control made and changed as the
// mod's screens do (the engine stand-in measures its text), and the transforms the mod places models with.
using System.Linq;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using Xunit;

namespace BelroTo.Tests
{
	[Collection("Engine")]
	public class SdkTests
	{
		readonly EngineFixture _engine;

		public SdkTests(EngineFixture engine)
		{
			_engine = engine;
		}

		// A right-to-left row whose height transform halves the child: the child stands at the top.
		[Fact]
		public void RightToLeftWithAHeightTransformPlacesTheChildAtTheTop()
		{
			var panel = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, HeightTransform = DimensionTransform.Half, Size = new Size(200, 100) };
			var child = new Panel { Size = new Size(50, 80) };
			panel.Children.Add(child);

			Assert.Equal((50f, 0f), (child.Height, child.Y));
		}

		// Tabs sized to their text (the default appearance's item width is 0); the shown page removed.
		[Fact]
		public void RemovingTheShownPageShowsTheFirstWithOneTabForEachPage()
		{
			var tabs = new TabControl();
			var pages = new[] { new Panel { Text = "One" }, new Panel { Text = "Two" }, new Panel { Text = "Three" } };
			tabs.Children.Add(pages);
			tabs.ActiveTabPage = pages[1];

			tabs.Children.Remove(pages[1]);

			Assert.Same(pages[0], tabs.ActiveTabPage);
			// The control's own children: the pages' panel, then the strip of tab buttons.
			var strip = ((Control)tabs).Children[1];
			Assert.Equal(new[] { "One", "Three" }, strip.Children.Select(b => b.Text).OrderBy(t => t));
		}

		// The world axes as RotateX and RotateY turn about them: X is Vector3.Right, Y Vector3.Forward.
		[Fact]
		public void TranslateXAndTranslateYMoveAlongTheirAxes()
		{
			var moved = Transform.Identity.TranslateX(2f).TranslateY(3f).Translation;

			Assert.Equal((2f, 3f, 0f), (moved.X, moved.Y, moved.Z));
		}

		// Tabs on the left, disabled tabs hidden: the shown first page disabled shows the next page, the first with a tab.
		[Fact]
		public void DisablingTheShownFirstPageOfLeftTabsShowsTheNextPage()
		{
			var tabs = new TabControl { TabAlignment = TabAlignment.Left };
			var pages = new[] { new Panel { Text = "One" }, new Panel { Text = "Two" }, new Panel { Text = "Three" } };
			tabs.Children.Add(pages);

			pages[0].Enabled = false;

			Assert.Same(pages[1], tabs.ActiveTabPage);
			Assert.False(pages[0].Visible);
		}

		// Disabled tabs hidden: a disabled page added beside the one enabled page starts hidden and changes no tab.
		[Fact]
		public void AddingADisabledPageBesideTheOnlyEnabledPageKeepsItShown()
		{
			var tabs = new TabControl();
			var shown = new Panel { Text = "One" };
			tabs.Children.Add(shown);
			var changes = 0;
			tabs.ActiveTabChanged += sender => changes++;

			tabs.Children.Add(new Panel { Text = "Two", Enabled = false });

			Assert.Same(shown, tabs.ActiveTabPage);
			Assert.Equal(0, changes);
		}
	}
}
