/*
 * Holds a list of achievement statuses inside a single object.
 */
using System.Collections.Generic;

namespace ElveNo
{

public class AAchievementStatusWrapper
{
    public List<AAchievementStatus> Statuses;
}

}
