using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	[Collection(JobsCollection.Name)]
	public class TaskTests
	{
		private readonly JobsHost Host;

		public TaskTests(JobsHost host)
		{
			Host = host;
		}

		[Fact]
		public void AWonBattleFinishesATaskWhoseRewardIsPaidOnceAndTheTasksMenuShowsTheNext()
		{
			Host.ToMap();
			// The first path's first task (win one battle) in its slot, as the debug menu's tasks tab sets it.
			TaskManager.Inst.DebugSetNewTask(TaskManager.Inst.TaskData.TaskPathA[0], TaskTracks.TrackA);
			Host.Until(() => (string)Host.Record().Hero["Tasks"]["TaskPathA"]["Id"] == "PathA_WinBattles1");
			int gold = (int)Host.Record().Hero["Gold"];

			// A won battle finishes it; its 150 gold is paid by clear_task_rewards, and the path goes on to its next task.
			LiveEventTests.WinBountyBattle(Host);
			Host.Until(() => (string)Host.Record().Hero["Tasks"]["TaskPathA"]["Id"] == "PathA_WinBattles2");
			Assert.Equal(gold + Host.Record().Results.Last().Gold + 150, (int)Host.Record().Hero["Gold"]);
			Assert.Empty((JArray)Host.Record().Hero["TaskRewardsData"]);

			// Back to the map, where rb twice opens the tasks menu, which shows it.
			LiveEventTests.BackToMap(Host);
			Host.Press("rb", 1f);
			Host.Press("rb", 2f);
			TasksMenu menu = Assert.IsType<TasksMenu>(Host.Primary.GetTopMenu());
			Assert.Equal("Win 3 battles", menu.TaskPathA.Label.text);
			Assert.Equal("0/3", menu.TaskPathA.Progress.text);

			// A second clear_task_rewards pays nothing.
			gold = (int)Host.Record().Hero["Gold"];
			bool cleared = false;
			GWSimpleLoader.LoadAction("clear_task_rewards", null, () => cleared = true);
			Host.Until(() => cleared);
			Assert.Equal(gold, (int)Host.Record().Hero["Gold"]);
			Host.Press("back", 1f);
		}

		[Fact]
		public void ATaskProgressWrittenAndReadBackLooksUpItsTaskInTheTaskData()
		{
			// The progress as the requests write it (GWJson) holds its task's id, not the task; read back, its task
			// is the task data's.
			TaskProgress progress = TaskManager.Inst.TaskProgresses.TaskPathA;
			string json = GWJson.SerializeObject(progress);
			Assert.DoesNotContain("\"UserTask\"", json);
			TaskProgress read = GWJson.DeserializeObject<TaskProgress>(json);
			Assert.Equal(progress.Id, read.Id);
			Assert.Same(TaskManager.Inst.TaskData.GetTask(progress.Id), read.UserTask);
		}
	}
}
