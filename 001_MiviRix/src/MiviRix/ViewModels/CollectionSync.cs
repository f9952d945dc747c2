/*
 * Brings an observable list to the membership and order of a source list while keeping the
 * existing view-model instances. Stale items are removed first. The source is then walked in
 * order: matches are updated and moved into place, and missing ones are created and inserted.
 */
using System.Collections.ObjectModel;

namespace MiviRix.App.ViewModels;

/// <summary>
/// Sincroniza una ObservableCollection con una lista fuente sin tirar el contenido.
/// Mantener las instancias hace que las vistas no parpadeen de un refresco al siguiente.
/// </summary>
public static class CollectionSync
{
    /// <summary>
    /// Keys are compared as strings, and target keys must be unique because ToDictionary throws on
    /// a duplicate. Example: target [A,B,C] and source [C,A,D] drop B, move C to 0, keep A at 1 and
    /// insert D at 2, giving [C,A,D].
    /// </summary>
    public static void Sync<TVm, TModel>(
        ObservableCollection<TVm> target,
        IReadOnlyList<TModel> source,
        Func<TModel, string> modelKey,
        Func<TVm, string> vmKey,
        Func<TModel, TVm> create,
        Action<TVm, TModel> update)
    {
        var keys = new HashSet<string>(source.Select(modelKey));

        for (int i = target.Count - 1; i >= 0; i--)
        {
            if (!keys.Contains(vmKey(target[i])))
            {
                target.RemoveAt(i);
            }
        }

        var existing = target.ToDictionary(vmKey);
        for (int i = 0; i < source.Count; i++)
        {
            var model = source[i];
            if (existing.TryGetValue(modelKey(model), out var vm))
            {
                update(vm, model);
                int current = target.IndexOf(vm);
                if (current != i && i < target.Count)
                {
                    target.Move(current, i);
                }
            }
            else
            {
                var added = create(model);
                update(added, model);
                if (i <= target.Count)
                {
                    target.Insert(i, added);
                }
                else
                {
                    target.Add(added);
                }
            }
        }
    }
}
