// Stand-in for MasterAudio (DarkTonic.MasterAudio), an audio device: it prints what it plays or stops.
using System;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public static class MasterAudio
    {
        public static void StartPlaylist(string playlistName) => Console.WriteLine("MasterAudio: playlist " + playlistName + " starts");
        public static void PlaySound(string soundGroupName) => Console.WriteLine("MasterAudio: sound " + soundGroupName);
        public static void PlaySound3DAtTransform(string soundGroupName, Transform sourceTrans) =>
            Console.WriteLine("MasterAudio: sound " + soundGroupName + " at " + sourceTrans.name);
        public static void StopAllPlaylists() => Console.WriteLine("MasterAudio: all playlists stop");
    }

    /// <summary>A playlist controller of the scene; its AudioSource plays the playlist.</summary>
    public class PlaylistController : MonoBehaviour
    {
        public static PlaylistController InstanceByName(string playlistControllerName, bool errorIfNotFound) =>
            GameObject.Find(playlistControllerName).GetComponent<PlaylistController>();

        public AudioSource ActiveAudioSource => GetComponent<AudioSource>();
    }
}
