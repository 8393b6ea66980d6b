/*
 * The constructor reads every line of a text file into a list, including blank lines, then queues
 * one RemoveUsersByListTask with that list on the TaskManager singleton. The file is opened by a
 * name relative to the working directory, and a missing file makes File.OpenText throw before any
 * task is queued.
 */
using Game.Tasks;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using System.Collections.Generic;
using System.IO;

namespace Game
{
    public class RemoveUsersFromFile
    {
        private List<string> _users;

        public RemoveUsersFromFile()
        {
            _users = new List<string>();

            using (StreamReader sr = File.OpenText("hackers_alt.txt"))
            {
                string s = string.Empty;
                while ((s = sr.ReadLine()) != null)
                {
                    _users.Add(s);
                }
            }

            RemoveUsersByListTask task = new RemoveUsersByListTask(_users);
            Singleton<TaskManager>.Instance.AddTask(task);
        }
    }
}
