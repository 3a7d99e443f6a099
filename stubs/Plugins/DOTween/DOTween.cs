// Stand-in for DOTween (DG.Tweening): the static DOTween class (KillAll).
namespace DG.Tweening
{
    public static class DOTween
    {
        public static void KillAll(bool complete = false)
        {
            foreach (Tween tween in Tween.active.ToArray())
            {
                tween.Kill(complete);
            }
        }
    }
}
