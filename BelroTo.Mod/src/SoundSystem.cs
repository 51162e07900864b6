/*
 * Wraps FMOD Studio for the game: it creates and configures the audio system, loads every bank
 * from the sound data folder, and builds the sound catalogue, rule sets and animation triggers
 * from sounds.json. Sounds are played by creating an event instance and passing it to
 * PlayInstance, which applies the per-group volume and optionally records the instance in a
 * channel slot so the next sound on that slot replaces it. Instances that must track a moving
 * agent are kept in a per-frame update list that UpdateSound drives after ticking FMOD. Initialize
 * must run before any playback, because playback reads the system handles and volume table it
 * fills. On a server, agent sounds are sent to nearby clients as numeric sound ids.
 */
using FMOD;
using FMOD.Studio;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using Steamworks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace BelroTo.Mod
{
	public class SoundSystem
	{
		/// <summary>
		/// Describes where a played instance belongs: a Channel of -1 means the instance is not
		/// recorded in the channel table, while any other value names a slot that GetInstance and
		/// PlayInstance use to replace an earlier sound.
		/// </summary>
		public struct SoundEventChannelHash
		{
			public int Channel;

			public SoundChannels ChannelGroup;

			public bool PrivateChannel;

			/// <summary>
			/// Optional owner of the sound. PlayInstance compares it with the local player's agent
			/// to decide whether the sound gets top channel priority.
			/// </summary>
			public Agent Agent;

			public SoundEventChannelHash(int channel, SoundChannels channelGroup, bool privateChannel, Agent agent = null)
			{
				Channel = channel;
				PrivateChannel = privateChannel;
				ChannelGroup = channelGroup;
				Agent = agent;
			}
		}

		/// <summary>
		/// Carries an agent sound from server to client as a sound id, an agent id and a follow
		/// flag. The receiving side resolves both ids and plays the sound at the agent.
		/// </summary>
		private class SendAgentSoundNetworkAction : AbstractNetmsgAction
		{
			private IntNetworkElementBits _soundId;

			private IntNetworkElementBits _agentId;

			private BoolNetworkElement _followAgent;

			public override string Name => "SendAgentSound";

			public SendAgentSoundNetworkAction()
			{
				// Each id uses 24 bits, so the largest value sent intact is 16777215 (2^24 - 1).
				// SendSoundToClients passes its arguments in the same order these elements are
				// created.
				_soundId = new IntNetworkElementBits(this, 24, 0);
				_agentId = new IntNetworkElementBits(this, 24, 0);
				_followAgent = new BoolNetworkElement(this);
			}

			/// <summary>
			/// Drops the message silently if the agent is unknown, no longer valid, or the lookup
			/// throws, or if the sound id is outside the catalogue. Only then is the single sound
			/// played, following the agent when the flag is set.
			/// </summary>
			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				Agent agentById;
				try
				{
					agentById = World.GetAgentById(_agentId.Value);
					if (agentById == null || !agentById.Valid)
					{
						return;
					}
				}
				catch
				{
					return;
				}
				int soundId = _soundId.Value;
				if (soundId < 0 || soundId >= SoundSystem._soundEvents.Count)
				{
					return;
				}
				SoundTrigger.PlayAgentSoundFollow(new List<SoundEvent>
				{
					SoundSystem._soundEvents[soundId]
				}, agentById, _followAgent.Value);
			}
		}

		/// <summary>
		/// One entry in the per-frame update list. UpdateEvents calls UpdateAction with the
		/// instance, Param and Source each frame until the instance reports STOPPED.
		/// </summary>
		public struct SoundUpdateEvent
		{
			public EventInstance Instance;

			public object Source;

			public object Param;

			public Action<EventInstance, object, object> UpdateAction;
		}

		private static float lastDebugUpdate;

		/// <summary>
		/// Banks that loaded successfully. LoadBankFile adds to this list only when FMOD reports
		/// success.
		/// </summary>
		private static List<Bank> __banks;

		private static string SoundPath;

		private static bool _debug;

		public static DebugInformation SoundInformation;

		/// <summary>
		/// Catalogue in file order. A sound's Id is its index here, which lets network messages
		/// refer to sounds by number.
		/// </summary>
		public static List<SoundEvent> _soundEvents;

		public static Dictionary<string, SoundEvent> _soundsDictionary;

		public static Dictionary<string, List<string>> SoundEmittersRules;

		/// <summary>
		/// Maps the hash code of a SoundEventChannelHash to the last instance started on that slot,
		/// so a new sound on the same slot can stop the old one first.
		/// </summary>
		private static Dictionary<int, EventInstance> _channelEventInstances;

		private static List<SoundUpdateEvent> _soundUpdateEvents;

		private static FMOD.Studio.System __system;

		private static ChannelGroup __master;

		private static FMOD.System __lowLevelSystem;

		/// <summary>
		/// The first DSP of the master channel group. The debug overlay reads its output metering
		/// to show the overall loudness.
		/// </summary>
		private static DSP __mixerHead;

		/// <summary>
		/// Volume for each channel group, filled from the user config by InitializeSoundLevels.
		/// PlayInstance looks entries up by group, so a group must be present here before a sound
		/// of that group is played.
		/// </summary>
		private static Dictionary<SoundChannels, float> __volumeLevels;

		private static List<string> _privateChannelSounds;

		public static EventInstance MainMenuMusic;

		public static EventInstance BarracksMusic;

		public static AbstractNetmsgAction SendAgentSound;

		public static List<EventInstance> currentActive;

		public static EventInstance StrategicMapAmbientSound;

		public static bool UseAgentHeadAsListenePosition;

		/// <summary>
		/// Boost applied to sounds flagged as private-channel. It is set to 2.5 in the static
		/// constructor, so a group volume of 0.4 becomes 1.0.
		/// </summary>
		private static float PrivateChannelVolumeMultiplier;

		private static string _activeReverb;

		public static bool Mute
		{
			get;
			set;
		}

		public static bool Debug
		{
			get
			{
				return _debug;
			}
			set
			{
				_debug = value;
				World.FrameStarted -= DrawDebugOverlay;
			}
		}

		/// <summary>
		/// Refreshes the debug panel at most every 0.25 seconds of world time. Rows show CPU,
		/// memory and output loudness, then a totals row and the ten events with the most live
		/// instances, each broken down by playback state.
		/// </summary>
		private static void DrawDebugOverlay(float time)
		{
			if (Network.MyPlayer?.Agent == null || (SoundInformation != null && SoundInformation.Disabled))
			{
				return;
			}
			if (lastDebugUpdate + 0.25f < World.Time)
			{
				if (SoundInformation == null)
				{
					SoundInformation = new DebugInformation(GuiHorizontalAlignment.Left, GuiVerticalAlignment.Top, false)
					{
						DisplayMessage = false
					};
					SoundInformation.ShowPanel();
				}
				FMOD.Studio.CPU_USAGE cpuUsage = default(FMOD.Studio.CPU_USAGE);
				__system.getCPUUsage(out cpuUsage);
				SoundInformation.Set($"CPU: dsp = {cpuUsage.dspUsage:F1}%, studio = {cpuUsage.studioUsage:F1}%", 1);
				Memory.GetStats(out var currentalloced, out var maxalloced);
				// Shifting right by 20 divides by 1048576 to give whole megabytes, so 52428800
				// bytes shows as 50MB.
				SoundInformation.Set($"MEMORY: cur = {currentalloced >> 20}MB, max = {maxalloced >> 20}MB\n", 2);
				__system.getLowLevelSystem(out var lowLevelSystem);
				DSP_METERING_INFO inputInfo = new DSP_METERING_INFO();
				DSP_METERING_INFO outputInfo = new DSP_METERING_INFO();
				__mixerHead.getMeteringInfo(inputInfo, outputInfo);
				float rms = 0f;
				// The RMS values of all output channels are combined as the square root of their
				// mean square.
				for (int i = 0; i < outputInfo.numchannels; i++)
				{
					rms += outputInfo.rmslevel[i] * outputInfo.rmslevel[i];
				}
				rms = Mathf.Sqrt(rms / outputInfo.numchannels);
				// Converts to decibels after scaling by sqrt(2). For example, rms 0.5 gives 0.707
				// and 20*log10(0.707) is about -3.0 dB. Silence shows as -80. With zero channels
				// the division gives NaN, the comparison fails, and -80 is shown as well.
				double decibels = ((rms > 0f) ? (20.0 * Math.Log10((double)rms * Math.Sqrt(2.0))) : (-80.0));
				if (decibels > 10.0)
				{
					decibels = 10.0;
				}
				SoundInformation.Set($"VOLUME: RMS = {decibels:f2}db\n", 3);
				Dictionary<SoundEvent, EventInstance[]> instancesByEvent = new Dictionary<SoundEvent, EventInstance[]>();
				foreach (SoundEvent soundEvent in _soundEvents)
				{
					soundEvent.Event.getInstanceList(out var instances);
					instancesByEvent.Add(soundEvent, instances);
				}
				int line = 0;
				line++;
				// Keys 10 and 11 are not FMOD states. They are extra counters used below: 10
				// counts virtual instances, and 11 counts non-virtual instances that are playing.
				Dictionary<PLAYBACK_STATE, int> totals = new Dictionary<PLAYBACK_STATE, int>
				{
					[PLAYBACK_STATE.STARTING] = 0,
					[PLAYBACK_STATE.PLAYING] = 0,
					[PLAYBACK_STATE.STOPPED] = 0,
					[PLAYBACK_STATE.STOPPING] = 0,
					[PLAYBACK_STATE.SUSTAINING] = 0,
					[(PLAYBACK_STATE)10] = 0,
					[(PLAYBACK_STATE)11] = 0
				};
				foreach (KeyValuePair<SoundEvent, EventInstance[]> entry in (from x in instancesByEvent
					orderby x.Value.Length descending
					select x).Take(10))
				{
					int instanceCount = entry.Value.Length;
					entry.Key.Event.getPath(out var path);
					Dictionary<PLAYBACK_STATE, int> counts = new Dictionary<PLAYBACK_STATE, int>
					{
						[PLAYBACK_STATE.STARTING] = 0,
						[PLAYBACK_STATE.PLAYING] = 0,
						[PLAYBACK_STATE.STOPPED] = 0,
						[PLAYBACK_STATE.STOPPING] = 0,
						[PLAYBACK_STATE.SUSTAINING] = 0,
						[(PLAYBACK_STATE)10] = 0,
						[(PLAYBACK_STATE)11] = 0
					};
					foreach (EventInstance instance in entry.Value)
					{
						instance.getPlaybackState(out var state);
						counts[state]++;
						instance.isVirtual(out var isvirtual);
						if (isvirtual)
						{
							counts[(PLAYBACK_STATE)10]++;
						}
						else if (state == PLAYBACK_STATE.PLAYING)
						{
							counts[(PLAYBACK_STATE)11]++;
						}
					}
					foreach (KeyValuePair<PLAYBACK_STATE, int> count in counts)
					{
						totals[count.Key] += count.Value;
					}
					bool hasVirtual = counts[(PLAYBACK_STATE)10] > 0;
					entry.Key.Event.isOneshot(out var isoneshot);
					// Rows of events that have any virtual instance are drawn in dark magenta to
					// make them stand out.
					SoundInformation.Set($"S: +{instanceCount} ~{counts[PLAYBACK_STATE.STARTING]} |{counts[PLAYBACK_STATE.PLAYING]} -{counts[PLAYBACK_STATE.STOPPING]} :{counts[PLAYBACK_STATE.STOPPED]} ={counts[PLAYBACK_STATE.SUSTAINING]} V{counts[(PLAYBACK_STATE)10]}, VP{counts[(PLAYBACK_STATE)11]}==  {(isoneshot ? "OneS" : "LOOP")},  {Helper.CleanPath(path, false)}", 4 + line, hasVirtual ? GuiColor.DarkMagenta : GuiColor.Black);
					line++;
				}
				SoundInformation.Set($"S: ~START{totals[PLAYBACK_STATE.STARTING]} PLAY|{totals[PLAYBACK_STATE.PLAYING]} STOP-{totals[PLAYBACK_STATE.STOPPING]} END:{totals[PLAYBACK_STATE.STOPPED]} SUST={totals[PLAYBACK_STATE.SUSTAINING]} V{totals[(PLAYBACK_STATE)10]}, VP{totals[(PLAYBACK_STATE)11]}==  ,  ", 4, GuiColor.Black);
				lastDebugUpdate = (float)World.Time;
				SoundInformation.Refresh();
			}
		}

		public static void ShowDebugMessage(object message)
		{
			if (Debug)
			{
				DebugMessage.Add("SND: " + message, GuiColor.MediumPurple);
			}
		}

		/// <summary>
		/// Registers the network action and releases the FMOD system when the game exits. The
		/// static state itself is built by the static constructor and by Initialize.
		/// </summary>
		public SoundSystem()
		{
			RegisterNetmessageActions();
			Game.Exiting += Game_Exiting;
		}

		private void Game_Exiting()
		{
			if (__system != null)
			{
				__system.release();
			}
		}

		/// <summary>
		/// Returns true only for RESULT.OK, which is 0. Any other result is formatted with FMOD's
		/// error text and either logged or reported to Engine.Fatal, depending on the fatal flag.
		/// </summary>
		private static bool HandleFmodResult(RESULT result, string message, bool fatal = false)
		{
			if (result != 0)
			{
				string errorText = string.Format("FMOD error: {0}.\n{1}: {2}", message, result, Error.String(result));
				if (fatal)
				{
					Engine.Fatal("Sound system error", errorText);
				}
				else
				{
					Engine.Log(LogType.Error, errorText);
				}
				return false;
			}
			return true;
		}

		private static RESULT DebugCallback(DEBUG_FLAGS flags, string file, int line, string func, string message)
		{
			return RESULT.OK;
		}

		/// <summary>
		/// The FMOD part runs only on a client with a visible window and sound enabled. The
		/// catalogue and rules are always loaded, so servers can still resolve sound names and ids.
		/// </summary>
		public static void Initialize()
		{
			if (!Game.IsDedicatedServer && !BelroTo.HiddenWindow && !ManualConfig.MyConfig.SoundsDisabled)
			{
				HandleFmodResult(FMOD.Studio.System.create(out __system), "failed to create studio system", fatal: true);
				FMOD.Studio.INITFLAGS studioFlags = FMOD.Studio.INITFLAGS.NORMAL;
				// Debug and Beta builds use LIVEUPDATE in place of NORMAL, which lets FMOD Studio
				// connect to the running game.
				if (Game.BuildType == BuildType.Debug || Game.BuildType == BuildType.Beta)
				{
					studioFlags = FMOD.Studio.INITFLAGS.LIVEUPDATE;
				}
				int maxchannels = 1024;
				// Quality 0 to 3 maps to 128, 512, 1024 or 2048 virtual channels. Any other value
				// keeps the default of 1024.
				switch (ManualConfig.MyConfig.SoundQuality)
				{
				case 0:
					maxchannels = 128;
					break;
				case 1:
					maxchannels = 512;
					break;
				case 2:
					maxchannels = 1024;
					break;
				case 3:
					maxchannels = 2048;
					break;
				}
				HandleFmodResult(__system.initialize(maxchannels, studioFlags, FMOD.INITFLAGS._3D_RIGHTHANDED | FMOD.INITFLAGS.CHANNEL_LOWPASS | FMOD.INITFLAGS.CHANNEL_DISTANCEFILTER | FMOD.INITFLAGS.VOL0_BECOMES_VIRTUAL | FMOD.INITFLAGS.GEOMETRY_USECLOSEST, IntPtr.Zero), "failed to initialize studio system", fatal: true);
				// Each handle here is read from the one obtained before it. A failure is fatal,
				// because later calls use all of them.
				HandleFmodResult(__system.getLowLevelSystem(out __lowLevelSystem), "failed to get low level system", fatal: true);
				HandleFmodResult(__lowLevelSystem.getMasterChannelGroup(out __master), "failed to get master channel group", fatal: true);
				HandleFmodResult(__master.getDSP(0, out __mixerHead), "failed to get dsp", fatal: true);
				SetListenerTransformVelocity(Transform.Identity, Vector3.Zero);
				Game.FrameEnded += UpdateSound;
				// The master bank and its strings bank load first; the strings bank is what lets
				// GetEvent find events by their path. LoadAllBankFiles then skips every file whose
				// name starts with "Master Bank", so these two are not loaded twice.
				LoadBankFile("Master Bank");
				LoadBankFile("Master Bank.strings");
				LoadAllBankFiles();
			}
			// InitializeSoundList must run before InitializeSoundRulesAndTriggers, because the
			// rules resolve sound names through _soundsDictionary.
			InitializeSoundList();
			InitializeSoundRulesAndTriggers();
			if (!Game.IsDedicatedServer && !BelroTo.HiddenWindow && !ManualConfig.MyConfig.SoundsDisabled)
			{
				InitializeSoundLevels();
			}
		}

		public static void PlayStrategicMapAmbience()
		{
			// GetSound returns a list of events, and PlaySoundEvent keeps the instance of the last
			// one started. Only that instance gets the music volume.
			StrategicMapAmbientSound = PlaySoundEvent(SoundRules.SoundRuleDict["_DRM_amb"].GetSound());
			StrategicMapAmbientSound?.setVolume(__volumeLevels[SoundChannels.Music]);
		}

		public static void StopStrategicMapAmbience()
		{
			StrategicMapAmbientSound?.stop(STOP_MODE.ALLOWFADEOUT);
		}

		/// <summary>
		/// Starts menu music only if none is already tracked, so repeated calls do not stack
		/// tracks. The lyrics flag chooses between the two menu rules. Barracks music is faded out
		/// and forgotten.
		/// </summary>
		public static void PlayMainMenuMusic(bool lyrics)
		{
			if (MainMenuMusic == null)
			{
				MainMenuMusic = PlaySoundEvent(SoundRules.SoundRuleDict[lyrics ? "_Main_Menu_Special" : "_Main_Menu"].GetSound());
				MainMenuMusic?.setVolume(__volumeLevels[SoundChannels.Music]);
			}
			BarracksMusic?.stop(STOP_MODE.ALLOWFADEOUT);
			BarracksMusic = null;
		}

		/// <summary>
		/// Mirror of PlayMainMenuMusic: the menu music fades out, and barracks music starts only if
		/// it is not already tracked.
		/// </summary>
		public static void PlayBarracksMusic()
		{
			MainMenuMusic?.stop(STOP_MODE.ALLOWFADEOUT);
			MainMenuMusic = null;
			if (BarracksMusic == null)
			{
				BarracksMusic = PlaySoundEvent(SoundRules.SoundRuleDict["_Barracks_Music"].GetSound());
				BarracksMusic?.setVolume(__volumeLevels[SoundChannels.Music]);
			}
		}

		public static void StopMusic()
		{
			MainMenuMusic?.stop(STOP_MODE.ALLOWFADEOUT);
			MainMenuMusic = null;
			BarracksMusic?.stop(STOP_MODE.ALLOWFADEOUT);
			BarracksMusic = null;
		}

		public static void Cone3dSet(float a, float b, float c)
		{
			__master.set3DConeSettings(a, b, c);
		}

		public static void Cone3dSPread(float a)
		{
			__master.set3DSpread(a);
		}

		public static void set3dSettings(float a, float b, float c)
		{
			HandleFmodResult(__lowLevelSystem.set3DSettings(a, b, c), "failed to set 3d settings");
		}

		/// <summary>
		/// The Personal group reuses the SFX setting. Of the running sounds, only MainMenuMusic is
		/// adjusted here; other groups take the new level the next time an instance goes through
		/// PlayInstance.
		/// </summary>
		public static void InitializeSoundLevels()
		{
			__master.setVolume(ManualConfig.MyConfig.MasterChannelVolume);
			__volumeLevels[SoundChannels.Background] = ManualConfig.MyConfig.BackgroundChannelVolume;
			__volumeLevels[SoundChannels.Dialog] = ManualConfig.MyConfig.DialogChannelVolume;
			__volumeLevels[SoundChannels.Foley] = ManualConfig.MyConfig.FoleyChannelVolume;
			__volumeLevels[SoundChannels.Footsteps] = ManualConfig.MyConfig.FootstepChannelVolume;
			__volumeLevels[SoundChannels.Music] = ManualConfig.MyConfig.MusicChannelVolume;
			__volumeLevels[SoundChannels.SFX] = ManualConfig.MyConfig.SFXChannelVolume;
			__volumeLevels[SoundChannels.Personal] = ManualConfig.MyConfig.SFXChannelVolume;
			__volumeLevels[SoundChannels.UI] = ManualConfig.MyConfig.UiChannelVolume;
			__volumeLevels[SoundChannels.Voice] = ManualConfig.MyConfig.VoiceChannelVolume;
			if (MainMenuMusic != null)
			{
				MainMenuMusic.setVolume(__volumeLevels[SoundChannels.Music]);
			}
		}

		/// <summary>
		/// Runs on every FrameEnded once Initialize has subscribed it. FMOD Studio processes queued
		/// commands only when update is called, so the follow callbacks and channel updates run
		/// after it.
		/// </summary>
		private static void UpdateSound(float time)
		{
			if (Game.IsDedicatedServer && !BelroTo.HiddenWindow && !ManualConfig.MyConfig.SoundsDisabled)
			{
				return;
			}
			__system.update();
			UpdateEvents();
			if (!Game.IsDedicatedServer)
			{
				UpdateAgentSoundChannels();
			}
		}

		/// <summary>
		/// Only agents within 32 units of the camera are updated, on channels 0 and 1.
		/// </summary>
		private static void UpdateAgentSoundChannels()
		{
			foreach (Agent agent in TransformHelper.GetAgentInRange(Camera.ViewerPosition.Translation, 32f))
			{
				for (int i = 0; i < 2; i++)
				{
					SoundTrigger.AgentAnimationSoundUpdateChannel(agent, i);
				}
			}
		}

		/// <summary>
		/// Instances that report STOPPED are removed from the list, and live ones get their
		/// callback.
		/// </summary>
		private static void UpdateEvents()
		{
			for (int i = 0; i < _soundUpdateEvents.Count; i++)
			{
				SoundUpdateEvent soundUpdateEvent = _soundUpdateEvents[i];
				soundUpdateEvent.Instance.getPlaybackState(out var state);
				if (state != PLAYBACK_STATE.STOPPED)
				{
					// The callback receives Param before Source, matching the (instance, param,
					// agentObj) order of UpdateAgentSoundPosition.
					soundUpdateEvent.UpdateAction(soundUpdateEvent.Instance, soundUpdateEvent.Param, soundUpdateEvent.Source);
				}
				else
				{
					_soundUpdateEvents.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Reads sounds.json a second time, for rules and animation triggers. Any name that cannot
		/// be resolved reaches SoundError, which throws and stops loading.
		/// </summary>
		public static void InitializeSoundRulesAndTriggers()
		{
			JObject json = JObject.Parse(File.ReadAllText(SoundPath + "sounds.json"));
			SoundRules.VoiceDependentSounds = json["VoiceDependentSounds"].ToObject<HashSet<string>>();
			SoundRules.SoundRuleDict = new Dictionary<string, SoundRules>();
			if (json["SoundEmitters"] != null)
			{
				SoundEmittersRules = json["SoundEmitters"].ToObject<Dictionary<string, List<string>>>();
			}
			// Each rule set maps a name to a list of entries. An entry's Sound field holds sound
			// names separated by "|", and every other key becomes a rule through GetRulePair.
			foreach (KeyValuePair<string, List<Dictionary<string, string>>> ruleSet in json["Rules"].ToObject<Dictionary<string, List<Dictionary<string, string>>>>())
			{
				SoundRules soundRules = new SoundRules();
				foreach (Dictionary<string, string> entry in ruleSet.Value)
				{
					if (entry["Sound"] == null)
					{
						continue;
					}
					if (entry["Sound"].Split('|').Any((string s) => !_soundsDictionary.ContainsKey(s) && !SoundRules.VoiceDependentSounds.Contains(s)))
					{
						SoundError(ruleSet.Key + ": Sound '" + entry["Sound"] + "' is not defined - check for spelling mistakes");
					}
					// Plain names are resolved directly. Voice-dependent names get the configured
					// VoicePreset put in front, so preset P with name grunt looks up "Pgrunt".
					SoundRuleEntry soundRuleEntry = new SoundRuleEntry((from s in entry["Sound"].Split('|')
						where !SoundRules.VoiceDependentSounds.Contains(s)
						select _soundsDictionary[s]).ToList());
					foreach (string voiceSound in from s in entry["Sound"].Split('|')
						where SoundRules.VoiceDependentSounds.Contains(s)
						select s)
					{
						soundRuleEntry.SoundEvent.Add(_soundsDictionary[ManualConfig.MyConfig.VoicePreset + voiceSound]);
					}
					foreach (KeyValuePair<string, string> rule in entry)
					{
						if (!(rule.Key == "Sound"))
						{
							KeyValuePair<SoundRules.RuleTypes, int> rulePair = SoundRules.GetRulePair(rule.Key, rule.Value);
							soundRuleEntry.Rule.Add(rulePair.Key, rulePair.Value);
						}
					}
					soundRules.Rules.Add(soundRuleEntry);
				}
				SoundRules.SoundRuleDict.Add(ruleSet.Key, soundRules);
			}
			SoundTrigger.SoundTriggers = new List<SoundTrigger.SoundTriggerAnimation>();
			List<JContainer> triggers = json["AnimationTriggers"].ToObject<List<JContainer>>();
			Dictionary<string, Action<List<SoundEvent>, Agent>> actionCache = new Dictionary<string, Action<List<SoundEvent>, Agent>>();
			foreach (JContainer trigger in triggers)
			{
				Dictionary<string, object> triggerData = trigger.ToObject<Dictionary<string, object>>();
				string actionName = (string)triggerData["Action"];
				if (!actionCache.TryGetValue(actionName, out var action))
				{
					// The Action value must name a public static method of SoundTrigger whose
					// signature fits Action<List<SoundEvent>, Agent>. It is bound through
					// reflection.
					action = (Action<List<SoundEvent>, Agent>)Delegate.CreateDelegate(typeof(Action<List<SoundEvent>, Agent>), typeof(SoundTrigger).GetMethod(actionName));
				}
				// Trigger has the form "Sound:a|b" or "Rule:x|y". With any other prefix both lists
				// stay null, and the trigger is registered without sounds or rules.
				string[] triggerParts = ((string)triggerData["Trigger"]).Split(':');
				List<SoundEvent> sounds = null;
				List<SoundRules> rules = null;
				if (triggerParts[0].Equals("Sound", StringComparison.InvariantCultureIgnoreCase))
				{
					sounds = new List<SoundEvent>();
					foreach (string sound in from s in triggerParts[1].Split('|')
						where !SoundRules.VoiceDependentSounds.Contains(s)
						select s)
					{
						if (!_soundsDictionary.ContainsKey(sound) && !SoundRules.VoiceDependentSounds.Contains(sound))
						{
							SoundError("no SOUND with the name '" + sound + "' exists! ");
						}
						sounds.Add(_soundsDictionary[sound]);
					}
					foreach (string voiceSound in from s in triggerParts[1].Split('|')
						where SoundRules.VoiceDependentSounds.Contains(s)
						select s)
					{
						if (!_soundsDictionary.ContainsKey(ManualConfig.MyConfig.VoicePreset + voiceSound))
						{
							SoundError("no SOUND with the name '" + ManualConfig.MyConfig.VoicePreset + voiceSound + "' exists! ");
						}
						sounds.Add(_soundsDictionary[ManualConfig.MyConfig.VoicePreset + voiceSound]);
					}
				}
				else if (triggerParts[0].Equals("Rule", StringComparison.InvariantCultureIgnoreCase))
				{
					rules = new List<SoundRules>();
					string[] ruleNames = triggerParts[1].Split('|');
					foreach (string ruleName in ruleNames)
					{
						if (!SoundRules.SoundRuleDict.ContainsKey(ruleName))
						{
							SoundError("no RULE with the name '" + ruleName + "' exists! ");
						}
						rules.Add(SoundRules.SoundRuleDict[ruleName]);
					}
				}
				string wildCardPath = (string)triggerData["Animation"];
				// A path containing "*" is matched as a wildcard against every AgentAction under
				// /mod, searched recursively. One trigger is added for each match, and a wildcard
				// that matches nothing is an error.
				if (wildCardPath.Contains("*"))
				{
					Regex regex = Helper.WildcardToRegex(wildCardPath, false);
					List<AgentAction> animations = (from x in Assets.GetMany<AgentAction>("/mod", recursive: true)
						where regex.IsMatch(x.Path)
						select x).ToList();
					if (animations.Count == 0)
					{
						SoundError("no ANIMATIONS match with the wildcard search " + wildCardPath);
					}
					foreach (AgentAction animation in animations)
					{
						// Progress is unboxed as a double and then narrowed, so a JSON integer
						// such as 1 would fail the cast, while 1.0 works.
						SoundTrigger.AddAnimationTrigger(animation.Path, (float)(double)triggerData["Progress"], sounds, rules, action);
					}
				}
				else
				{
					if (Assets.TryGet<AgentAction>(wildCardPath) == null)
					{
						SoundError("no ANIMATION with the path '" + wildCardPath + "' exists!");
					}
					SoundTrigger.AddAnimationTrigger(wildCardPath, (float)(double)triggerData["Progress"], sounds, rules, action);
				}
			}
			// The lookup is built only after all triggers are added, grouping them by animation
			// action for fast use at runtime.
			SoundTrigger.SoundTriggerLookup = SoundTrigger.SoundTriggers.ToLookup((SoundTrigger.SoundTriggerAnimation x) => x.Action);
		}

		/// <summary>
		/// Builds the catalogue from the Sounds object in file order. An entry with a null Path
		/// becomes an event with no FMOD path, and that event's Event is what PlayEvent and
		/// GetInstance check for null.
		/// </summary>
		private static void InitializeSoundList()
		{
			Dictionary<string, int> channels = new Dictionary<string, int>();
			JObject json = JObject.Parse(File.ReadAllText(SoundPath + "sounds.json"));
			Debug = json["Debug"].ToObject<bool>();
			foreach (KeyValuePair<string, JContainer> entry in json["Sounds"].ToObject<Dictionary<string, JContainer>>())
			{
				Dictionary<string, object> soundData = entry.Value.ToObject<Dictionary<string, object>>();
				SoundEvent soundEvent = ((soundData["Path"] != null) ? new SoundEvent((string)soundData["Path"], (bool)soundData["Preload"]) : new SoundEvent(null, preload: true));
				if (soundData.ContainsKey("Channel"))
				{
					string channelName = (string)soundData["Channel"];
					if (!channels.TryGetValue(channelName, out var channelIndex))
					{
						channelIndex = channels.Count;
						channels[channelName] = channelIndex;
					}
				}
				if (soundData.ContainsKey("ChannelGroup"))
				{
					string channelGroup = (string)soundData["ChannelGroup"];
					// Enum.Parse is case-sensitive here and throws on a group name that
					// SoundChannels does not define.
					soundEvent.ChannelGroup = (SoundChannels)Enum.Parse(typeof(SoundChannels), channelGroup);
				}
				// The Id is set before the Add, so it equals the entry's index in _soundEvents.
				soundEvent.Id = _soundEvents.Count;
				_soundsDictionary.Add(entry.Key, soundEvent);
				_soundEvents.Add(soundEvent);
			}
		}

		/// <summary>
		/// Always throws. The padding lines make the message easy to spot in a log or crash report.
		/// </summary>
		private static void SoundError(string s)
		{
			throw new Exception("\n\n\n========================================\n" + s + "\n========================================\n\n\n\n\n");
		}

		private static void OnFrame(float time)
		{
			__system.update();
		}

		public static void SwitchListenerPosition()
		{
			UseAgentHeadAsListenePosition = !UseAgentHeadAsListenePosition;
			Game.Message("UseAgentHeadAsListenePosition =" + UseAgentHeadAsListenePosition, uint.MaxValue);
		}

		/// <summary>
		/// Returns silently when audio is off, but throws on a dedicated server. In head mode, the
		/// transform keeps its orientation but takes the head bone's translation, and the agent's
		/// own velocity replaces the given one.
		/// </summary>
		public static void SetListenerTransformVelocity(Transform transform, Vector3 velocity)
		{
			if (BelroTo.HiddenWindow || ManualConfig.MyConfig.SoundsDisabled)
			{
				return;
			}
			if (Game.IsDedicatedServer)
			{
				throw new NotSupportedException();
			}
			if (UseAgentHeadAsListenePosition && Network.MyPlayer?.Agent != null)
			{
				Transform bonePosition = Network.MyPlayer.Agent.GetBonePosition((int)Common.Common.Bones.Head);
				transform.ClearTranslation();
				transform.Translate(bonePosition.Translation);
				velocity = Network.MyPlayer.Agent.Velocity;
			}
			HandleFmodResult(__system.setListenerAttributes(0, GetTransformVelocity(transform, velocity)), "failed to set listener attributes");
		}

		/// <summary>
		/// Copies forward, up, position and velocity one component at a time into FMOD's 3D
		/// attribute struct.
		/// </summary>
		public static FMOD.Studio._3D_ATTRIBUTES GetTransformVelocity(Transform transform, Vector3 velocity)
		{
			FMOD.Studio._3D_ATTRIBUTES result = default(FMOD.Studio._3D_ATTRIBUTES);
			result.forward.x = transform.Forward.X;
			result.forward.y = transform.Forward.Y;
			result.forward.z = transform.Forward.Z;
			result.up.x = transform.Up.X;
			result.up.y = transform.Up.Y;
			result.up.z = transform.Up.Z;
			result.position.x = transform.Translation.X;
			result.position.y = transform.Translation.Y;
			result.position.z = transform.Translation.Z;
			result.velocity.x = velocity.X;
			result.velocity.y = velocity.Y;
			result.velocity.z = velocity.Z;
			return result;
		}

		public static void LoadBankFile(string name)
		{
			if (HandleFmodResult(__system.loadBankFile(SoundPath + name + ".bank", LOAD_BANK_FLAGS.NORMAL, out var bank), $"failed to load bank file {SoundPath + name}"))
			{
				__banks.Add(bank);
			}
		}

		/// <summary>
		/// Path.GetExtension returns ".bank", so the EndsWith("bank") test accepts those files. The
		/// name is passed without extension because LoadBankFile adds ".bank" again.
		/// </summary>
		public static void LoadAllBankFiles()
		{
			foreach (string file in Directory.EnumerateFileSystemEntries(SoundPath))
			{
				if (!Path.GetFileNameWithoutExtension(file).StartsWith("Master Bank") && Path.GetExtension(file).EndsWith("bank"))
				{
					LoadBankFile(Path.GetFileNameWithoutExtension(file));
				}
			}
		}

		/// <summary>
		/// Returns null when audio is off. A failed lookup is logged rather than thrown, and the
		/// description is returned as FMOD set it.
		/// </summary>
		public static EventDescription GetEvent(string path)
		{
			if (Game.IsDedicatedServer || BelroTo.HiddenWindow || ManualConfig.MyConfig.SoundsDisabled)
			{
				return null;
			}
			EventDescription description;
			HandleFmodResult(__system.getEvent("event:" + path, out description), $"failed to get event {path}");
			return description;
		}

		/// <summary>
		/// The same as GetEvent, but uses FMOD's "snapshot:" prefix, which is how reverb snapshots
		/// are addressed.
		/// </summary>
		public static EventDescription GetReverb(string path)
		{
			if (Game.IsDedicatedServer || BelroTo.HiddenWindow || ManualConfig.MyConfig.SoundsDisabled)
			{
				return null;
			}
			EventDescription description;
			HandleFmodResult(__system.getEvent("snapshot:" + path, out description), $"failed to get snapshot {path}");
			return description;
		}

		/// <summary>
		/// Plays on channel -1, so the instance is never recorded in the channel table and never
		/// replaces another sound.
		/// </summary>
		private static EventInstance PlayEvent(SoundEvent e)
		{
			if (e.Event == null)
			{
				return null;
			}
			if (HandleFmodResult(e.Event.createInstance(out var instance), "failed to create sound event instance"))
			{
				PlayInstance(instance, new SoundEventChannelHash(-1, e.ChannelGroup, e.PrivateChannel));
			}
			return instance;
		}

		/// <summary>
		/// Returns a new instance that has not been started; the caller starts it with one of the
		/// PlayInstance methods. When stopOldChannel is set and the slot already holds an instance,
		/// that one is faded out and released first.
		/// </summary>
		public static EventInstance GetInstance(SoundEvent soundEvent, SoundEventChannelHash channelHash, bool stopOldChannel = true)
		{
			if (stopOldChannel && channelHash.Channel != -1 && _channelEventInstances.TryGetValue(channelHash.GetHashCode(), out var oldInstance))
			{
				oldInstance.stop(STOP_MODE.ALLOWFADEOUT);
				oldInstance.release();
			}
			if (soundEvent.Event == null)
			{
				return null;
			}
			HandleFmodResult(soundEvent.Event.createInstance(out var instance), "failed to create sound event instance");
			return instance;
		}

		/// <summary>
		/// Sets the volume and priority, starts the instance, records it in its slot if it has one,
		/// and then releases the handle. In FMOD, release lets the instance free itself once it
		/// stops, while the handle stays usable until then.
		/// </summary>
		public static bool PlayInstance(EventInstance inst, SoundEventChannelHash channelHash)
		{
			if (inst == null)
			{
				return false;
			}
			if (Mute)
			{
				inst.setVolume(0f);
			}
			// Priority 0 is the most important on FMOD's channel priority scale. If the local
			// player has no agent, a hash with no agent also matches, because both sides are null.
			if (channelHash.Agent == Network.MyPlayer?.Agent || channelHash.Channel == 2)
			{
				inst.setProperty(EVENT_PROPERTY.CHANNELPRIORITY, 0f);
			}
			// Group value 0 leaves the instance at its event volume. Any other group reads
			// __volumeLevels, so that group must have an entry.
			if (channelHash.ChannelGroup != 0)
			{
				float volume = __volumeLevels[channelHash.ChannelGroup];
				if (channelHash.PrivateChannel)
				{
					volume *= PrivateChannelVolumeMultiplier;
				}
				inst.setVolume(volume);
			}
			bool result = HandleFmodResult(inst.start(), "failed to start sound event instance");
			if (channelHash.Channel != -1)
			{
				_channelEventInstances[channelHash.GetHashCode()] = inst;
			}
			inst.release();
			return result;
		}

		public static bool PlayInstanceOnPosition(EventInstance inst, SoundEventChannelHash hash, Transform position)
		{
			if (inst == null)
			{
				return false;
			}
			inst.set3DAttributes(GetTransformVelocity(position, Vector3.Zero));
			return PlayInstance(inst, hash);
		}

		/// <summary>
		/// The starting position and velocity come from the agent. With followAgent set, the
		/// instance is also put on the update list with the agent as Source, so
		/// UpdateAgentSoundPosition moves it every frame until it stops.
		/// </summary>
		public static bool PlayInstanceOnAgent(EventInstance inst, SoundEventChannelHash hash, Agent agent, bool followAgent = false)
		{
			if (inst == null)
			{
				return false;
			}
			inst.set3DAttributes(GetTransformVelocity(agent.Position, agent.Velocity));
			if (followAgent)
			{
				AddUpdateEvent(inst, UpdateAgentSoundPosition, null, agent);
			}
			return PlayInstance(inst, hash);
		}

		/// <summary>
		/// When the agent is no longer valid, the instance keeps its last position instead of being
		/// stopped.
		/// </summary>
		private static void UpdateAgentSoundPosition(EventInstance inst, object param, object agentObj)
		{
			if (agentObj == null)
			{
				return;
			}
			Agent agent = (Agent)agentObj;
			if (agent.Valid)
			{
				inst.set3DAttributes(GetTransformVelocity(agent.Position, agent.Velocity));
			}
		}

		public static void PlaySound(object o1 = null, object o2 = null, object o3 = null, object o4 = null)
		{
		}

		/// <summary>
		/// Starts every event in the list and returns the instance of the last one, or null for a
		/// null or empty list.
		/// </summary>
		public static EventInstance PlaySoundEvent(List<SoundEvent> soundEvents)
		{
			if (soundEvents == null)
			{
				return null;
			}
			EventInstance result = null;
			foreach (SoundEvent soundEvent in soundEvents)
			{
				result = PlayEvent(soundEvent);
			}
			return result;
		}

		/// <summary>
		/// Names that are not a rule set are ignored without an error.
		/// </summary>
		public static void PlaySoundEvent(string sound)
		{
			if (SoundRules.SoundRuleDict.ContainsKey(sound))
			{
				PlaySoundEvent(SoundRules.SoundRuleDict[sound].GetSound());
			}
		}

		/// <summary>
		/// The entry stays in the list until the instance reports STOPPED or OnGamemodeDestroy
		/// clears the list.
		/// </summary>
		public static void AddUpdateEvent(EventInstance instance, Action<EventInstance, object, object> updateAction, object param, object source)
		{
			SoundUpdateEvent item = new SoundUpdateEvent
			{
				Instance = instance,
				UpdateAction = updateAction,
				Source = source,
				Param = param
			};
			_soundUpdateEvents.Add(item);
		}

		/// <summary>
		/// Assigns a static field from an instance method, so each new SoundSystem replaces the
		/// registered action.
		/// </summary>
		private void RegisterNetmessageActions()
		{
			SendAgentSound = new SendAgentSoundNetworkAction();
		}

		public static void SetMasterVolume(float v)
		{
			// Shows the FMOD result of setVolume as a message, not the volume itself.
			Game.Message(__master.setVolume(v), uint.MaxValue);
		}

		public static void SetFootstepsVolume(float v)
		{
			// Shows the assigned value. Sounds already playing are unchanged; the new level
			// applies the next time PlayInstance runs for this group.
			Game.Message(__volumeLevels[SoundChannels.Footsteps] = v, uint.MaxValue);
		}

		public static void SetFoleyVolume(float v)
		{
			Game.Message(__volumeLevels[SoundChannels.Foley] = v, uint.MaxValue);
		}

		/// <summary>
		/// The camera transform is not read, and the snapshot name is fixed. After the first call
		/// _activeReverb already equals it, so later calls start nothing.
		/// </summary>
		public static void SetReverb(Transform mCameraTransform)
		{
			if (Game.IsDedicatedServer || BelroTo.HiddenWindow || ManualConfig.MyConfig.SoundsDisabled)
			{
				return;
			}
			string reverb = "/reverb_open";
			if (_activeReverb != reverb)
			{
				_activeReverb = reverb;
				if (HandleFmodResult(GetReverb(reverb).createInstance(out var snapshot), "failed to create snapshot instance"))
				{
					snapshot.start();
				}
			}
		}

		/// <summary>
		/// Stops at once and releases every instance on the update list, then empties it. The
		/// channel table is left unchanged.
		/// </summary>
		public static void OnGamemodeDestroy()
		{
			foreach (SoundUpdateEvent soundUpdateEvent in _soundUpdateEvents)
			{
				soundUpdateEvent.Instance.stop(STOP_MODE.IMMEDIATE);
				soundUpdateEvent.Instance.release();
			}
			_soundUpdateEvents.Clear();
		}

		/// <summary>
		/// Collects agents within 64 units of origin. In personal mode, only the agent with agentId
		/// is kept. Removing exludeAgent from a HashSet does nothing when that agent is null or
		/// absent.
		/// </summary>
		public static void SendSoundToClients(Vector3 origin, int soundEventId, int agentId, bool follow, Agent exludeAgent = null, bool personal = false)
		{
			HashSet<Agent> agents = new HashSet<Agent>();
			foreach (Agent agent in TransformHelper.GetAgentInRange(origin, 64f))
			{
				if (!personal || agent.Id == agentId)
				{
					agents.Add(agent);
				}
			}
			agents.Remove(exludeAgent);
			if (Network.IsServer)
			{
				// A personal sound goes only to the player of the one matching agent, and only if
				// that agent has a player.
				if (personal)
				{
					if (agents.Count > 0 && agents.FirstOrDefault().Player != null)
					{
						SendAgentSound.SendToClient(agents.FirstOrDefault().Player, soundEventId, agentId, follow);
					}
				}
				else
				{
					SendAgentSound.SendToInitializedClientsForAgents(agents, soundEventId, agentId, follow);
				}
			}
			else
			{
				SoundTrigger.PlayAgentSoundFollow(new List<SoundEvent>
				{
					_soundEvents[soundEventId]
				}, World.GetAgentById(agentId), follow);
			}
		}

		/// <summary>
		/// Sets up every collection before first use. SoundPath points to the Sounds folder under
		/// the data path, and both bank loading and sounds.json are read from there.
		/// </summary>
		static SoundSystem()
		{
			lastDebugUpdate = 0f;
			__banks = new List<Bank>();
			SoundPath = BelroTo.GetDataPath("Sounds\\");
			_soundEvents = new List<SoundEvent>();
			_soundsDictionary = new Dictionary<string, SoundEvent>();
			SoundEmittersRules = new Dictionary<string, List<string>>();
			_channelEventInstances = new Dictionary<int, EventInstance>();
			_soundUpdateEvents = new List<SoundUpdateEvent>();
			__volumeLevels = new Dictionary<SoundChannels, float>();
			_privateChannelSounds = new List<string>
			{
				"round_won",
				"flag_lost",
				"flag_captured",
				"round_lost",
				"unlocked_item",
				"level_up",
				"arrow_imp_body"
			};
			currentActive = new List<EventInstance>();
			PrivateChannelVolumeMultiplier = 2.5f;
			_activeReverb = null;
		}
	}
}
