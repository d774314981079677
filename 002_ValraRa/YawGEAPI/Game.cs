using System.Collections.Generic;

namespace YawGEAPI
{
    /// <summary>
    /// A game plug-in, exported through MEF with a "Name" metadata entry.
    /// </summary>
    public interface Game
    {
        /// <summary>
        /// Text shown in the game's description panel (HTML is allowed).
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Whether the game offers PatchGame.
        /// </summary>
        bool PatchAble { get; }

        /// <summary>
        /// Names of the inputs the plug-in feeds; the index of a name is its input index.
        /// </summary>
        string[] GetInputData();

        List<Profile_Component> DefaultProfile();

        LedEffect DefaultLED();

        /// <summary>
        /// Called before Init. The plug-in feeds its inputs through controller.SetInput.
        /// </summary>
        void SetReferences(IProfileManager controller);

        /// <summary>
        /// The game is started: begin reading it.
        /// </summary>
        void Init();

        /// <summary>
        /// The game is stopped: stop reading it.
        /// </summary>
        void Exit();

        /// <summary>
        /// Prepares the game to send its data. Runs off the UI thread.
        /// </summary>
        void PatchGame();
    }

    /// <summary>
    /// MEF metadata view of a Game export.
    /// </summary>
    public interface GameMetaData
    {
        string Name { get; }
    }

    /// <summary>
    /// What a plug-in may call on the application.
    /// </summary>
    public interface IProfileManager
    {
        void SetInput(int index, float value);

        /// <summary>
        /// Makes the current yaw the new zero, for example after a teleport.
        /// </summary>
        void ResetYawOffset();
    }
}
