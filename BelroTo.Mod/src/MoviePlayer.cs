using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Movie
{
    /// <summary>
    /// Gamemode "movie": plays the movies of the loaded map with a MovieTool, like the main menu
    /// does. Console lines the console does not know go to MovieTool.Execute (Play, Stop, Reset,
    /// ShowAll, HideAll).
    /// </summary>
    internal class MoviePlayer : Gamemode
    {
        public MovieTool MovieTool { get; private set; }

        public MoviePlayer()
        {
            Name = "MoviePlayer";
        }

        public override void Battle_Started()
        {
            base.Battle_Started();
            LogicCamera = new Camera(false);
            MovieTool = new MovieTool();
            MovieTool.Load(MovieTool.DataList[0]);
        }

        public override void Battle_Ended()
        {
            base.Battle_Ended();
            if (MovieTool != null)
            {
                MovieTool.Execute("Stop");
                MovieTool.Deactivate();
                MovieTool = null;
            }
        }

        public void Console(string[] args)
        {
            if (MovieTool == null)
            {
                Game.Message("No movie loaded");
                return;
            }

            MovieTool.Execute(args[0]);
        }
    }
}
