using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace MayonakaMayoiga
{
    /// <summary>
    /// Progress of one play: the current stage, its saved lines and the play time, plus the
    /// settings. Settings and the save slots live in the user's isolated storage as XML.
    /// </summary>
    public class GameState : IGameState
    {
        /// <summary>
        /// The slot screens lay out three slots.
        /// </summary>
        public static int FileNumber { get { return 3; } }
        public static string SaveTitleStrNodata { get { return "データなし"; } }

        // ステージ一覧（生成関数と表示名）
        private static readonly Func<Game, GameProgress>[] stages = { game => new GameStage_Room1(game) };
        private static readonly string[] stageNames = { "真夜中のお食事はいかが？" };

        private static readonly string configFileName = "config.xml";

        /// <summary>
        /// Game1 passes the time since the program started; this is the time of the last call, the
        /// same for every GameState, so a state made mid-run counts only from its own start.
        /// </summary>
        private static TimeSpan lastTimeMark = TimeSpan.Zero;

        /// <summary>
        /// The file layouts; XmlSerializer needs public types.
        /// </summary>
        public class ConfigData
        {
            public bool IsAutoDush = false;
            public bool IsFullScreen = false;
            public float MusicVolume = 1.0f;
            public float SEVolume = 1.0f;
        }
        public class SlotData
        {
            public int StageNumber;
            public string StageName;
            public long TotalTimeTicks;
            public List<string> StageData = new List<string>();
        }

        private ConfigData config;
        private int stageNumber = 0;
        private TimeSpan totalTime = TimeSpan.Zero;
        private List<string> stageData = new List<string>();

        public GameState(Game game)
        {
            config = read<ConfigData>(configFileName) ?? new ConfigData();
        }

        public float SEVolume
        {
            get { return config.SEVolume; }
            set { config.SEVolume = value; }
        }
        public float MusicVolume
        {
            get { return config.MusicVolume; }
            set { config.MusicVolume = value; }
        }
        public bool IsAutoDush
        {
            get { return config.IsAutoDush; }
            set { config.IsAutoDush = value; }
        }
        public bool IsFullScreen
        {
            get { return config.IsFullScreen; }
            set { config.IsFullScreen = value; }
        }
        public string CurrentStageName
        {
            get { return stageNames[stageNumber]; }
        }
        public TimeSpan TotalTime
        {
            get { return totalTime; }
        }

        /// <summary>
        /// Keeps the finished screen's lines; screens that are not stages write none and leave
        /// the stage's lines as they were.
        /// </summary>
        public void saveStageData(GameProgress progress)
        {
            List<string> data = new List<string>();
            progress.save(data);
            if (data.Count > 0)
            {
                stageData = data;
            }
        }

        public void addTotalTime(TimeSpan timeSinceStart)
        {
            totalTime += timeSinceStart - lastTimeMark;
            lastTimeMark = timeSinceStart;
        }

        /// <summary>
        /// Builds the current stage; with stage lines held, the stage resumes from them.
        /// </summary>
        public GameProgress getGameStage(Game game)
        {
            GameProgress stage = stages[stageNumber](game);
            if (stageData.Count > 0)
            {
                stage.load(stageData);
            }
            return stage;
        }

        public void goNextStage()
        {
            if (stageNumber + 1 < stages.Length)
            {
                stageNumber++;
            }
            stageData = new List<string>();
        }

        public void goBackStage()
        {
            if (stageNumber > 0)
            {
                stageNumber--;
            }
            stageData = new List<string>();
        }

        public void getFileDes(string[] fileDes, TimeSpan[] fileTimeSpan)
        {
            for (int i = 0; i < FileNumber; i++)
            {
                SlotData slot = read<SlotData>(slotFileName(i));
                fileDes[i] = slot == null ? SaveTitleStrNodata : slot.StageName;
                fileTimeSpan[i] = slot == null ? TimeSpan.Zero : new TimeSpan(slot.TotalTimeTicks);
            }
        }

        public void save(int fileNumber)
        {
            SlotData slot = new SlotData();
            slot.StageNumber = stageNumber;
            slot.StageName = CurrentStageName;
            slot.TotalTimeTicks = totalTime.Ticks;
            slot.StageData = stageData;
            write(slotFileName(fileNumber), slot);
        }

        public void load(int fileNumber)
        {
            SlotData slot = read<SlotData>(slotFileName(fileNumber));
            stageNumber = slot.StageNumber;
            totalTime = new TimeSpan(slot.TotalTimeTicks);
            stageData = slot.StageData;
        }

        public void configSave()
        {
            write(configFileName, config);
        }

        private static string slotFileName(int fileNumber)
        {
            return "save" + fileNumber + ".xml";
        }

        private static T read<T>(string fileName) where T : class
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                if (!store.FileExists(fileName))
                {
                    return null;
                }
                using (Stream stream = store.OpenFile(fileName, FileMode.Open))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                }
            }
        }

        private static void write<T>(string fileName, T data)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForAssembly())
            using (Stream stream = store.CreateFile(fileName))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, data);
            }
        }
    }
}
