CREATE TABLE Sys_user
(
    username nvarchar(50),
    pwd nvarchar(50)
);

CREATE TABLE token
(
    client_key nvarchar(50),
    token nvarchar(50),
    username nvarchar(50),
    act_state nvarchar(1)
);
