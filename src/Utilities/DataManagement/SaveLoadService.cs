/*
 * Saves and loads one record per data type. The key storage supplies the key, the serializer
 * converts the data to text, and the repository stores it. LoadAsync sorts every outcome into a
 * LoadStatus instead of throwing, and SaveAsync reports a failure inside the SaveResult.
 * RemoveAsync and ExistsAsync let repository exceptions reach the caller.
 */
using System;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Utilities.DataManagement.DataRepository;
using _Project.Develop.Runtime.Utilities.DataManagement.KeysStorage;
using _Project.Develop.Runtime.Utilities.DataManagement.Serializers;

namespace _Project.Develop.Runtime.Utilities.DataManagement
{
    public class SaveLoadService : ISaveLoadService
    {
        private readonly IDataSerializer _serializer;
        private readonly IDataRepository _repository;
        private readonly IDataKeysStorage _keys;

        public SaveLoadService(IDataSerializer serializer, IDataRepository repository, IDataKeysStorage keys)
        {
            _serializer = serializer;
            _repository = repository;
            _keys = keys;
        }

        /// <summary>
        /// NotFound without a save; InvalidData when the text does not deserialize, gives null or
        /// fails the validator; Failed when the repository throws.
        /// </summary>
        public async Task<LoadResult<TData>> LoadAsync<TData>(Func<TData, bool> validator = null) where TData : class, ISaveData
        {
            string key = _keys.GetKeyFor<TData>();
            string text;

            try
            {
                // Checking existence first makes a missing save NotFound, instead of passing null
                // text to the serializer.
                if (!await _repository.ExistsAsync(key))
                    return new LoadResult<TData>(LoadStatus.NotFound);
                text = await _repository.ReadAsync(key);
            }
            catch (Exception)
            {
                return new LoadResult<TData>(LoadStatus.Failed);
            }

            TData data;

            try
            {
                // Deserializing in its own try block makes parse errors InvalidData rather than
                // Failed.
                data = _serializer.Deserialize<TData>(text);
            }
            catch (Exception)
            {
                return new LoadResult<TData>(LoadStatus.InvalidData);
            }

            // The validator lets the caller reject parsed data, for example out-of-range values.
            // Without one, any non-null result counts as Success.
            if (data == null || (validator != null && !validator(data)))
                return new LoadResult<TData>(LoadStatus.InvalidData);
            return new LoadResult<TData>(LoadStatus.Success, data);
        }

        public async Task<SaveResult> SaveAsync<TData>(TData data) where TData : ISaveData
        {
            try
            {
                // Serialization also runs inside the try, so a serializer exception is returned in
                // the SaveResult as well.
                await _repository.WriteAsync(_keys.GetKeyFor<TData>(), _serializer.Serialize(data));
                return new SaveResult();
            }
            catch (Exception exception)
            {
                // The exception is carried in the result, so callers that do not inspect the
                // result never see it.
                return new SaveResult(exception);
            }
        }

        public Task RemoveAsync<TData>() where TData : ISaveData =>
            _repository.RemoveAsync(_keys.GetKeyFor<TData>());

        public Task<bool> ExistsAsync<TData>() where TData : ISaveData =>
            _repository.ExistsAsync(_keys.GetKeyFor<TData>());
    }
}
