/*
 * Maps task status values to fixed task icons and any other id to a tech icon; there is no
 * default, so an unresolved id is cached as null and draws no icon.
 */
using UnityEngine;
using Data.Classes;

namespace MyGUI
{
    public class TaskIcon: IconBase
    {
        public TaskIcon()
        {
        }

        protected override Texture GetNew(int id)
        {
            switch((TaskData.StatusType)id)
            {
                case TaskData.StatusType.New: return Resources.Load("icon/task02") as Texture;
                case TaskData.StatusType.Run: return Resources.Load("icon/task01") as Texture;
                case TaskData.StatusType.Finsh: return Resources.Load("icon/task03") as Texture;
                default: return Resources.Load("icon/tech/" + id) as Texture;
            }
        }
    }
}
