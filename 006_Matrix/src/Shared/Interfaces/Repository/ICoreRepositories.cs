/*
 * Declares the repository contracts for CellContainer, Cell, Configuration, Content and
 * ExecutionPlugin. None adds members of its own. Each only joins the same seven generic
 * interfaces, closed over its own model type, with that type as both input and result for inserts
 * and edits and a string key for reads. A change to one generic interface therefore reaches all
 * five repositories at once.
 */
using Matrix.Shared.Interfaces.Generic;
using Matrix.Shared.Models;

namespace Matrix.Shared.Interfaces.Repository;

/// <summary>
/// Repositories of the unit of work, built like IGridRepository from the generic operations.
/// </summary>
public interface ICellContainerRepository : IDeletableAsync<CellContainer>, IDeletableRangeAsync<CellContainer>, IInsertableAsync<CellContainer, CellContainer>, IEditableAsync<CellContainer, CellContainer>, IReadableAsync<string, CellContainer>, ISearchableAsync<CellContainer>, ISearchableListAsync<CellContainer>
{
}

/// <summary>
/// Cell follows exactly the same pattern, so code written against one repository's generic parts
/// works unchanged for another.
/// </summary>
public interface ICellRepository : IDeletableAsync<Cell>, IDeletableRangeAsync<Cell>, IInsertableAsync<Cell, Cell>, IEditableAsync<Cell, Cell>, IReadableAsync<string, Cell>, ISearchableAsync<Cell>, ISearchableListAsync<Cell>
{
}

public interface IConfigurationRepository : IDeletableAsync<Configuration>, IDeletableRangeAsync<Configuration>, IInsertableAsync<Configuration, Configuration>, IEditableAsync<Configuration, Configuration>, IReadableAsync<string, Configuration>, ISearchableAsync<Configuration>, ISearchableListAsync<Configuration>
{
}

public interface IContentRepository : IDeletableAsync<Content>, IDeletableRangeAsync<Content>, IInsertableAsync<Content, Content>, IEditableAsync<Content, Content>, IReadableAsync<string, Content>, ISearchableAsync<Content>, ISearchableListAsync<Content>
{
}

public interface IExecutionPluginRepository : IDeletableAsync<ExecutionPlugin>, IDeletableRangeAsync<ExecutionPlugin>, IInsertableAsync<ExecutionPlugin, ExecutionPlugin>, IEditableAsync<ExecutionPlugin, ExecutionPlugin>, IReadableAsync<string, ExecutionPlugin>, ISearchableAsync<ExecutionPlugin>, ISearchableListAsync<ExecutionPlugin>
{
}
