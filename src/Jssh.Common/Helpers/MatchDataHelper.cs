using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.DbSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers
{
    /// <summary>Pairs submitted (ss) rows with audited (sh) rows by a key, in list order: each audited row takes the first
    /// unpaired submitted row with its key. Rows the filter rejects take no part. Through <c>getDbShState</c> an audited row
    /// with no partner starts as added (Add), a paired one as updated from its partner (Update), and a submitted row with no partner as removed (Remove).</summary>
    public class MatchDataHelper<T, TKey>
    {
        private readonly IList<T> _ssList;
        private readonly IList<T> _shList;
        private readonly Func<T, object> _getDbShState;
        private readonly Func<T, TKey> _getKey;
        private readonly Func<T, bool> _filter;

        public MatchDataHelper(IList<T> ssList, IList<T> shList, Func<T, object> getDbShState, Func<T, TKey> getKey, Func<T, bool> filter = null)
        {
            _ssList = ssList;
            _shList = shList;
            _getDbShState = getDbShState;
            _getKey = getKey;
            _filter = filter ?? (_ => true);
        }

        public MatchResult<T> BeginMatchAndGetResult()
        {
            var result = new MatchResult<T>(_ssList, _shList);
            var unpaired = _ssList.Where(_filter).ToList();
            foreach (T sh in _shList.Where(_filter).ToList())
            {
                TKey key = _getKey(sh);
                int index = unpaired.FindIndex(ss => EqualityComparer<TKey>.Default.Equals(_getKey(ss), key));
                if (index < 0)
                {
                    SetState(sh, EnumDbShState.Add);
                    result.ShAddDataResult.Add(sh);
                    continue;
                }
                SetState(sh, EnumDbShState.Update);
                result.MatchSuccessedResult.Add((unpaired[index], sh));
                unpaired.RemoveAt(index);
            }
            foreach (T ss in unpaired)
            {
                SetState(ss, EnumDbShState.Remove);
                result.ShRemoveDataResult.Add(ss);
            }
            return result;
        }

        private void SetState(T row, EnumDbShState state) => (_getDbShState?.Invoke(row) as IDbShState)?.SetCurrentDbShState(state);
    }

    /// <summary>The outcome of a pairing: the pairs, the audited rows with no partner (added), the submitted rows with none (removed).</summary>
    public class MatchResult<T>
    {
        public MatchResult(IList<T> ssSource, IList<T> shSource)
        {
            SsSource = ssSource;
            ShSource = shSource;
        }

        public IList<T> SsSource { get; }
        public IList<T> ShSource { get; }
        public IList<(T, T)> MatchSuccessedResult { get; } = new List<(T, T)>();
        public IList<T> ShAddDataResult { get; } = new List<T>();
        public IList<T> ShRemoveDataResult { get; } = new List<T>();

        /// <summary>Runs an action on each added row and on each pair.</summary>
        public void HandleData(Action<MatchResult<T>, T> addAction, Action<MatchResult<T>, T, T> matchedAction)
        {
            foreach (T sh in ShAddDataResult.ToList()) addAction(this, sh);
            HandleMatchedData(matchedAction);
        }

        /// <summary>Runs an action on each added row, on each pair, and on each submitted row with no partner.</summary>
        public void HandleData(Action<MatchResult<T>, T> addAction, Action<MatchResult<T>, T, T> matchedAction, Action<MatchResult<T>, T> removeAction)
        {
            HandleData(addAction, matchedAction);
            foreach (T ss in ShRemoveDataResult.ToList()) removeAction(this, ss);
        }

        public void HandleMatchedData(Action<MatchResult<T>, T, T> matchedAction)
        {
            foreach (var (ss, sh) in MatchSuccessedResult.ToList()) matchedAction(this, ss, sh);
        }
    }
}
