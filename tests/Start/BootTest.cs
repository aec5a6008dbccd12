/*
 * Boots the game against a local game server, both storing data in a fresh temporary directory,
 * and steps the main scene until the game reports loaded. It then checks that the world map is on
 * the menu stack and that the server saved a file for the logged-in user.
 */
using System;
using System.IO;
using System.Threading;
using GameServer;
using Start;
using UnityEngine;
using Xunit;

namespace Tests.Start
{
    public class BootTest
    {
        [Fact]
        public void TheStartBootsThroughLoginToTheWorldMapWithThePlayersRecord()
        {
            // A new GUID directory keeps each run from reading an earlier run's player or server
            // data.
            var dir = Path.Combine(Path.GetTempPath(), "boot-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable(EngineHost.PersistentDataPathVariable, Path.Combine(dir, "player"));
            var server = new GameServerHost();
            server.Start(0, Path.Combine(dir, "server"));
            try
            {
                global::Start.Program.PointAtServer(server.Url);
                MainScene.Register();
                EngineHost.LoadScene(MainScene.Name);
                var device = new Device();
                // A new player continues from the engagement menu with the confirm button.
                for (int frame = 0; frame < 30 * 300 && (GWGameState.Inst == null || !GWGameState.Inst.HasGameLoaded); frame++)
                {
                    // Presses confirm every 30th frame (one simulated second at 1/30 s steps),
                    // only while the engagement menu is on top. The loop stops after 9,000 frames.
                    if (frame % 30 == 0 && GWGameState.Inst != null && GWGameState.Inst.UserData != null && GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() is EngagementMenu)
                        device.Handle("confirm");
                    EngineHost.Step(1f / 30f);
                    device.AfterFrame();
                    Thread.Sleep(1);
                }
                Assert.True(GWGameState.Inst.HasGameLoaded);
                Assert.Contains(GWMenuSuperSystem.Inst.PrimaryMenuSystem.MenuStack, menu => menu is WorldMap);
                Assert.True(File.Exists(Path.Combine(dir, "server", "users", GWGameState.Inst.UserCredentials.username + ".json")));
            }
            finally
            {
                // This runs even when an assertion fails, so the server never outlives the test.
                server.Stop();
            }
        }
    }
}
