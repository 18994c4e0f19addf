-- The rights bits that a user holds on a secured object: the user's own rights and those of each
-- of the user's groups, less the user's denials.
CREATE PROCEDURE Co_GetRights
    @vs_UserID varchar(50),
    @vs_SecuredObjectID varchar(50),
    @vi_Rights int OUTPUT
AS
BEGIN
    DECLARE @vi_Denials int;
    DECLARE @vs_GroupID varchar(50);
    SET @vi_Rights = ISNULL((SELECT MAX(Rights) FROM CoUserRights WHERE UPPER(UserID) = UPPER(@vs_UserID) AND UPPER(SecuredObjectID) = UPPER(@vs_SecuredObjectID)), 0);
    SET @vi_Denials = ISNULL((SELECT MAX(Denials) FROM CoUserRights WHERE UPPER(UserID) = UPPER(@vs_UserID) AND UPPER(SecuredObjectID) = UPPER(@vs_SecuredObjectID)), 0);
    SET @vs_GroupID = (SELECT MIN(ug.GroupID) FROM CoUserGroups ug INNER JOIN CoGroupRights gr ON gr.GroupID = ug.GroupID
        WHERE UPPER(ug.UserID) = UPPER(@vs_UserID) AND UPPER(gr.SecuredObjectID) = UPPER(@vs_SecuredObjectID));
    WHILE @vs_GroupID IS NOT NULL
    BEGIN
        SET @vi_Rights = @vi_Rights | ISNULL((SELECT MAX(Rights) FROM CoGroupRights WHERE GroupID = @vs_GroupID AND UPPER(SecuredObjectID) = UPPER(@vs_SecuredObjectID)), 0);
        SET @vs_GroupID = (SELECT MIN(ug.GroupID) FROM CoUserGroups ug INNER JOIN CoGroupRights gr ON gr.GroupID = ug.GroupID
            WHERE UPPER(ug.UserID) = UPPER(@vs_UserID) AND UPPER(gr.SecuredObjectID) = UPPER(@vs_SecuredObjectID) AND ug.GroupID > @vs_GroupID);
    END
    SET @vi_Rights = @vi_Rights & ~@vi_Denials;
END;
GO
